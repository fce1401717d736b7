/*
 * Customizes the shared map behaviour for this game: stage markers take sprites by star count,
 * blockers and riddle entrances show objects by state, and opening a stage plays an egg particle.
 * The constructor registers the instance as MapController.Instance. Most overrides call their base
 * first and then add to it. The egg particle is made per map area in OnChangeMapArea, moved by
 * ShowStageEffect, and shown for three seconds by the next OnUpdate, which reads and clears the
 * shared m_isShowStageOpenEffect flag.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class CookyMapController : MapController {

    GameObject m_stageBrokeEffect;
    /// <summary>
    /// Egg particle made by OnChangeMapArea under the map's 3D object; ShowStageEffect skips it
    /// while it is null, and OnUpdate logs an error instead.
    /// </summary>
    GameObject m_eggParticle;
    /// <summary>
    /// Set by ShowStageEffect and cleared by the next OnUpdate, so each request shows the particle
    /// once.
    /// </summary>
    bool m_isShowStageOpenEffect;
    public CookyMapController() {
        MapController.Instance = this;

        HeadYOffset = 6f;
        HeadZOffset = 4f;
        HeadXOffset = 0f;
    }

    public override void RefreshStageSprites(int stageNum, Transform stageTrans) {
        base.RefreshStageSprites(stageNum, stageTrans);

        var stageObj = stageTrans.FindComponent<MeshAtlas>("Point");
        // StageStars is indexed from zero while stage numbers start at 1.
        int star = LocalUser.Current.StageStars[stageNum - 1];
        
        // Example: stage 12 with 2 stars gives "MapPointStar2_hard" if HardStages lists it, and
        // "MapPointStar2" if not.
        if (CapsConfig.HardStages.Count(p => p.StageNum == stageNum) > 0) {
            stageObj.spriteName = "MapPointStar" + star + "_hard";
        } else {
            stageObj.spriteName = "MapPointStar" + star;
        }
    }

    protected override void PlayStageDisplayEffect(int stage) {
        base.PlayStageDisplayEffect(stage);

        // The sound, stage refresh and stage help run half a second after the base effect starts,
        // not at once.
        Timer.AddDelayFunc(0.5f, () => {
            AudioController.Play("BoardOut");
            RefreshStage(stage);
            SetStageHelp(true);
        });
    }

    public override void OnChangeMapArea(int index) {
        base.OnChangeMapArea(index);
        var broke = Resources.Load("Effects/EggEffect");
        // Each area change makes a new particle and keeps only the newest in m_eggParticle; it
        // starts hidden until OnUpdate shows it.
        m_eggParticle = GameObject.Instantiate(broke) as GameObject;
        m_eggParticle.transform.parent = m_map3DObj.transform;
        m_eggParticle.transform.localScale = Vector3.one;
        m_eggParticle.transform.localPosition = Vector3.zero;
        m_eggParticle.SetActive(false);
    }

    public override void OpenBlock() {
        base.OpenBlock();
        // The open pop-up is closed before the centered UIFlash window is shown.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        var window = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFlash", UIWindowManager.Anchor.Center, false, true);
        window.ShowWindow();
    }

    protected override void RefreshCurrentBlocker(Transform blocktrans, int blockStage, BlockerState state) {
        base.RefreshCurrentBlocker(blocktrans, blockStage, state);

        Transform available = null, passed = null;
        available = blocktrans.FindComponent<Transform>("Point");

        // Blocker ids are 1-based positions of this stage in the current map's blocker list, so
        // the third entry gives "Blocker3Passed". A stage not in the list makes FindIndex return
        // -1, so the id becomes 0.
        int blockerId = CapsConfig.MapBlockers[m_curMapIndex].FindIndex(p=>p.Stage == blockStage) + 1;

        passed = m_curMapAreaObj.transform.FindComponent<Transform>("Blocker" + blockerId + "Passed");

        // Locked hides both markers; Passed shows the area's passed marker and hides the whole
        // blocker; Available shows only its Point.
        if (state == BlockerState.Locked) {
            available.gameObject.SetActive(false);
            passed.gameObject.SetActive(false);
        } else if (state == BlockerState.Passed) {
            available.gameObject.SetActive(false);
            passed.gameObject.SetActive(true);
            blocktrans.gameObject.SetActive(false);
        } else if (state == BlockerState.Available) {
            passed.gameObject.SetActive(false);
            available.gameObject.SetActive(true);
        }
    }

    public override TimeNumber3D RefreshRiddleStage(Transform parent, int level) {
        base.RefreshRiddleStage(parent, level);
        RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(level);
        // The prefab is chosen by the state's integer value, so each state loads its own Riddle
        // prefab.
        GameObject riddleItem = Resources.Load("StartObjects/Riddle/Riddle" + state.ToInt()) as GameObject;
        GameObject gameObj = GameObject.Instantiate<GameObject>(riddleItem);
        gameObj.transform.parent = parent;
        gameObj.transform.localPosition = Vector3.zero;
        gameObj.transform.localScale = Vector3.one;
        gameObj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

        switch (state) {
            case RiddleManager.LevelState.LOCKED:
                // Locked riddles show sub-level progress out of SUB_LEVEL_COUNT; RiddleProgress is
                // indexed by level - 1.
                var progress = gameObj.transform.FindChild<FractionNumber3D>("NumberPassed");
                progress.SetNumber(LocalUser.Current.RiddleProgress[level - 1], RiddleManager.SUB_LEVEL_COUNT);
                break;
            case RiddleManager.LevelState.CAN_NOT_OPEN:
            case RiddleManager.LevelState.CAN_OPEN:
                var num = gameObj.transform.FindChild<FractionNumber3D>("NumberStar");

                int userStar = LocalUser.Current.TotalStar;
                int requireStar = RiddleManager.Singleton.GetTotalStar(level);
                // The numerator is red while the player has fewer stars than required, e.g. 40 of
                // 50, and green from 50 of 50 on.
                if (userStar < requireStar) {
                    num.NumeratorSurName = "RiddleProgressRedNum";
                } else {
                    num.NumeratorSurName = "RiddleProgressGreenNum";
                }

                num.SetNumber(userStar, requireStar);
                break;
            case RiddleManager.LevelState.OPENING:
                // Only the opening state returns its countdown display, so the caller can keep
                // updating it; every other state returns null.
                var time = gameObj.transform.FindChild<TimeNumber3D>("NumberTime");
                time.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime(level));
                return time;
        }

        return null;
    }

    /// <summary>
    /// A stage of -1 removes the pointer beside the riddle, under its parent. Any other stage places
    /// one pointer beside the riddle, reusing an existing "RiddlePoint" under the parent so only one
    /// is made.
    /// </summary>
    public override void RefreshRiddleFTUE(Transform riddle, int stage) {
        // A null riddle returns before the base call runs.
        if (riddle == null)
            return;
        base.RefreshRiddleFTUE(riddle, stage);

        if (stage == -1) {
            var point = riddle.parent.Find("RiddlePoint");
            if (point != null) {
                UnityEngine.Object.Destroy(point.gameObject);
            }
            return;
        }

        var parent = riddle.parent;

        var ftueObj = parent.Find("RiddlePoint");

        // A new pointer is named "RiddlePoint" so the next lookup and the -1 removal find it.
        if (ftueObj == null) {
            GameObject riddleItem = Resources.Load("StartObjects/Riddle/RiddlePoint") as GameObject;
            ftueObj = GameObject.Instantiate<GameObject>(riddleItem).transform;
            ftueObj.name = "RiddlePoint";
        }

        // The pointer shares the riddle's parent, so copying the riddle's local position, scale
        // and rotation lays it over the riddle.
        ftueObj.transform.parent = parent;
        ftueObj.transform.localPosition = riddle.localPosition;
        ftueObj.transform.localScale = riddle.localScale;
        ftueObj.transform.localRotation = riddle.localRotation;
    }

    public override void ShowStageEffect(int num) {
        m_isShowStageOpenEffect = true;
        // The stage number is turned into an index into m_mapStages; here the particle is only
        // moved, and OnUpdate shows it.
        int index = GetIndexFromStageNum(num);

        if (m_eggParticle != null) {
            m_eggParticle.transform.position = m_mapStages[index].position;
        }
    }

    protected override void OnUpdate() {
        if (m_isShowStageOpenEffect) {
            if (m_eggParticle != null) {
                m_eggParticle.gameObject.SetActive(true);
                // Hides the particle again three seconds after showing it.
                Timer.AddDelayFunc(3f, () => {
                    m_eggParticle.gameObject.SetActive(false);
                });
            } else {
                Debug.LogError("EggParticle is Null");
            }
            // Cleared whether or not the particle exists, so a missing particle logs one error per
            // request.
            m_isShowStageOpenEffect = false;
        }
    }

}
