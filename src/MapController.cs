using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The map of stages. The map (StartObjects/Map/Map3D, with the game's MapUI on it) shows one map
/// area at a time (StartObjects/Map/MapArea): a point per stage of the area, the blockers at the
/// area's end, the riddle markers and the portals to the areas beside it. Open stages show their
/// stars, the current one is marked and the player's head walks to it when a new stage opens.
/// Clicking an open stage opens UIStageInfo; clicking a reached blocker opens UIBlocker, or
/// UIBlockComplete when the stars are enough. The state calls Update every frame.
/// </summary>
public class MapController : TMapController
{
    /// <summary>What the map is moving: nothing, the view to a stage, the head to the next stage, or the head flying into another area.</summary>
    public enum MoveFlow
    {
        None,
        MoveMap,
        MoveHead,
        FlyBird,
    }

    /// <summary>Seconds the view takes to scroll to a stage.</summary>
    const float MoveMapTime = 0.5f;
    /// <summary>Seconds the head takes to walk to the next stage.</summary>
    const float MoveHeadTime = 1f;
    /// <summary>Seconds the head takes to fly into a new area.</summary>
    const float FlyBirdTime = 1.5f;
    /// <summary>Where the view keeps the stage it scrolls to, from the bottom of the screen.</summary>
    const float ViewStageY = 300f;
    /// <summary>The DB key of the highest blocker stage passed.</summary>
    const string PassedBlockerKey = "PassedBlockerStage";

    public static MapController Instance;

    public float HeadXOffset;
    public float HeadYOffset;
    public float HeadZOffset;

    protected GameObject m_map3DObj;
    protected GameObject m_curMapAreaObj;
    protected int m_curMapIndex = -1;
    /// <summary>The stage points of the current area, by GetIndexFromStageNum.</summary>
    protected Transform[] m_mapStages = new Transform[0];

    MapUI m_mapUI;
    Transform m_areas;
    Transform m_head;
    Transform m_stageHelp;
    Transform m_fog;
    int m_headStage;
    readonly HashSet<int> m_hiddenStages = new HashSet<int>();
    readonly Dictionary<int, TimeNumber3D> m_riddleTimes = new Dictionary<int, TimeNumber3D>();
    float m_lastRiddleTimeRefresh;
    bool m_hadPopUpWindow;

    // The running move: a transform sliding from one local position to another, then an action.
    Transform m_moveTrans;
    Vector3 m_moveFrom;
    Vector3 m_moveTo;
    float m_moveStartTime;
    float m_moveDuration;
    Action m_moveDone;

    public MoveFlow HeadMoveFlow { get; private set; }

    public int CurrentMapIndex
    {
        get { return m_curMapIndex; }
    }

    public bool IsMoving()
    {
        return HeadMoveFlow != MoveFlow.None;
    }

    #region Set-up and showing

    /// <summary>Builds the map object, hidden, under the game area's centre anchor.</summary>
    public void Init()
    {
        GameObject prefab = Resources.Load("StartObjects/Map/Map3D") as GameObject;
        m_map3DObj = UnityEngine.Object.Instantiate(prefab);
        m_map3DObj.name = "Map3D";
        if (UIWindowManager.Singleton != null && UIWindowManager.Singleton.GameAnchorObject[(int)UIWindowManager.Anchor.Center] != null)
        {
            m_map3DObj.transform.parent = UIWindowManager.Singleton.GameAnchorObject[(int)UIWindowManager.Anchor.Center].transform;
        }
        m_map3DObj.transform.localPosition = Vector3.zero;
        m_map3DObj.transform.localScale = Vector3.one;
        m_map3DObj.SetActive(false);

        m_mapUI = m_map3DObj.GetComponent<MapUI>();
        m_areas = m_map3DObj.transform.Find("Areas");
        m_head = m_areas.Find("Head");
        m_stageHelp = m_areas.Find("StageHelp");
        m_fog = m_map3DObj.transform.Find("Fog");
        RefreshMySocialHead();
    }

    /// <summary>Shows the map on the area of the player's stage and brings the head up to date.</summary>
    public void ShowMapObj()
    {
        if (m_map3DObj == null)
        {
            Init();
        }
        m_map3DObj.SetActive(true);
        OpenFog(true, false);
        if (m_curMapIndex < 0)
        {
            ChangeMapArea(GetMapAreaIndex(GetHeadTargetStage()));
        }
        else
        {
            RefreshArea();
        }
        StartHeadMove();
        CheckPopUpWindow();
    }

    public void HideMapObj()
    {
        if (m_map3DObj != null)
        {
            m_map3DObj.SetActive(false);
        }
        SetStageHelp(false);
    }

    /// <summary>Shows the map again after a screen that covered it (riddles, challenges).</summary>
    public void Show()
    {
        if (m_map3DObj == null || m_curMapIndex < 0)
        {
            ShowMapObj();
            return;
        }
        m_map3DObj.SetActive(true);
        OpenFog(true, true);
        RefreshArea();
        StartHeadMove();
        CheckPopUpWindow();
    }

    /// <summary>
    /// Draws the fog over the map (open false) while a screen covers it, or clears it away. The
    /// fade that effect asks for is not drawn, so the fog changes at once.
    /// </summary>
    public void OpenFog(bool open, bool effect)
    {
        if (m_fog != null)
        {
            m_fog.gameObject.SetActive(!open);
        }
        SetStageHelp(open && !IsMoving());
    }

    /// <summary>Shows the player's own picture on the head.</summary>
    public void RefreshMySocialHead()
    {
        if (m_head == null)
        {
            return;
        }
        Transform photo = m_head.Find("Photo");
        SocialHeadTexture head = photo != null ? photo.GetComponent<SocialHeadTexture>() : null;
        if (head != null)
        {
            head.TryDisplayHead(LocalUser.Current.LocalHead);
        }
    }

    #endregion

    #region Map areas

    /// <summary>The index of the map area that holds the stage (the last area for stages past its end).</summary>
    public int GetMapAreaIndex(int stageNum)
    {
        int[] ends = CapsConfig.MapAreaEndStageArray;
        if (ends == null || ends.Length == 0)
        {
            return 0;
        }
        for (int i = 0; i < ends.Length; i++)
        {
            if (stageNum <= ends[i])
            {
                return i;
            }
        }
        return ends.Length - 1;
    }

    /// <summary>The first stage of a map area.</summary>
    int GetAreaFirstStage(int mapIndex)
    {
        return mapIndex <= 0 ? 1 : CapsConfig.MapAreaEndStageArray[mapIndex - 1] + 1;
    }

    /// <summary>The last stage of a map area that the game has.</summary>
    int GetAreaLastStage(int mapIndex)
    {
        int[] ends = CapsConfig.MapAreaEndStageArray;
        int last = ends == null || ends.Length == 0 ? CapsConfig.TotalStageCount : ends[Mathf.Clamp(mapIndex, 0, ends.Length - 1)];
        return Mathf.Min(last, CapsConfig.TotalStageCount);
    }

    /// <summary>The index of a stage within its own map area, 0 for an area's first stage.</summary>
    public int GetIndexFromStageNum(int stageNum)
    {
        return stageNum - GetAreaFirstStage(GetMapAreaIndex(stageNum));
    }

    /// <summary>True while the player's open stage is the first stage of a map area and not yet passed.</summary>
    public bool IsAreaFirstStage()
    {
        int stage = LocalUser.Current.StageAvailableCount;
        int mapIndex = GetMapAreaIndex(stage);
        return mapIndex > 0 && stage == GetAreaFirstStage(mapIndex) && LocalUser.Current.FinishedStageCount < stage;
    }

    /// <summary>Hides the stages of the current area that are not open yet; each shows again with its display effect when it opens.</summary>
    public void HideAreaStages()
    {
        for (int i = 0; i < m_mapStages.Length; i++)
        {
            int stage = GetAreaFirstStage(m_curMapIndex) + i;
            if (!IsStageOpen(stage))
            {
                m_hiddenStages.Add(stage);
                m_mapStages[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>Replaces the shown area with another and builds its stages, blockers, riddles and portals.</summary>
    public void ChangeMapArea(int mapIndex)
    {
        if (m_map3DObj == null)
        {
            Init();
        }
        if (m_curMapAreaObj != null)
        {
            UnityEngine.Object.Destroy(m_curMapAreaObj);
        }
        m_hiddenStages.Clear();
        m_riddleTimes.Clear();

        GameObject prefab = Resources.Load("StartObjects/Map/MapArea") as GameObject;
        m_curMapAreaObj = UnityEngine.Object.Instantiate(prefab);
        m_curMapAreaObj.name = "MapArea" + (mapIndex + 1);
        m_curMapAreaObj.transform.parent = m_areas;
        m_curMapAreaObj.transform.localPosition = Vector3.zero;
        m_curMapAreaObj.transform.localScale = Vector3.one;
        m_curMapAreaObj.transform.SetAsFirstSibling();
        m_curMapIndex = mapIndex;
        m_curMapAreaObj.transform.FindComponent<MeshAtlas>("Background").spriteName = "bg" + (mapIndex + 1);

        BuildStages();
        BuildBlockers();
        BindPortals();
        OnChangeMapArea(mapIndex);
        RefreshArea();
        PlaceHead();
        ScrollTo(m_headStage > 0 && GetMapAreaIndex(m_headStage) == mapIndex ? m_headStage : GetAreaFirstStage(mapIndex));
    }

    void BuildStages()
    {
        Transform template = m_curMapAreaObj.transform.Find("Stages/Stage");
        int first = GetAreaFirstStage(m_curMapIndex);
        int count = Mathf.Max(0, GetAreaLastStage(m_curMapIndex) - first + 1);
        m_mapStages = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            int stage = first + i;
            GameObject stageObj = UnityEngine.Object.Instantiate(template.gameObject, template.parent);
            stageObj.name = "Stage" + stage;
            stageObj.transform.localPosition = GetStagePosition(i);
            stageObj.transform.localScale = Vector3.one;
            stageObj.SetActive(true);
            stageObj.AddChildComponentMouseClick(() => OnStageClicked(stage));
            m_mapStages[i] = stageObj.transform;
        }
    }

    /// <summary>Stage points wind up the area: left, middle, right, middle, one row higher each.</summary>
    Vector3 GetStagePosition(int index)
    {
        float[] xs = { -150f, 0f, 150f, 0f };
        return new Vector3(xs[index % xs.Length], 120f + index * 110f, 0f);
    }

    void BuildBlockers()
    {
        Transform template = m_curMapAreaObj.transform.Find("Blockers/Blocker");
        Transform passedTemplate = m_curMapAreaObj.transform.Find("BlockerPassed");
        var blockers = CapsConfig.MapBlockers[m_curMapIndex];
        for (int i = 0; i < blockers.Count; i++)
        {
            var blocker = blockers[i];
            // A blocker stands just after the last stage before the one it holds back.
            Vector3 pos = GetStagePosition(Mathf.Clamp(blocker.Stage - 1 - GetAreaFirstStage(m_curMapIndex), 0, Mathf.Max(0, m_mapStages.Length - 1))) + new Vector3(0f, 55f, 0f);

            GameObject blockerObj = UnityEngine.Object.Instantiate(template.gameObject, template.parent);
            blockerObj.name = "Blocker" + (i + 1);
            blockerObj.transform.localPosition = pos;
            blockerObj.transform.localScale = Vector3.one;
            blockerObj.SetActive(true);
            blockerObj.AddChildComponentMouseClick(() => OnBlockerClicked(blocker.Stage));

            GameObject passedObj = UnityEngine.Object.Instantiate(passedTemplate.gameObject, passedTemplate.parent);
            passedObj.name = "Blocker" + (i + 1) + "Passed";
            passedObj.transform.localPosition = pos;
            passedObj.transform.localScale = Vector3.one;
        }
    }

    void BindPortals()
    {
        m_curMapAreaObj.transform.Find("PortalNext").gameObject.AddChildComponentMouseClick(() => OnPortalClicked(m_curMapIndex + 1));
        m_curMapAreaObj.transform.Find("PortalPrev").gameObject.AddChildComponentMouseClick(() => OnPortalClicked(m_curMapIndex - 1));
    }

    void OnPortalClicked(int mapIndex)
    {
        if (!CanClickMap())
        {
            return;
        }
        UILoading.ShowLoading(() =>
        {
            ChangeMapArea(mapIndex);
            Timer.AddDelayFunc(0.5f, () => UILoading.HideLoading());
        });
    }

    /// <summary>
    /// The portal to the next area shows once the player has got past this area's end; the one back
    /// shows on every area but the first.
    /// </summary>
    public void RefreshPortals()
    {
        if (m_curMapAreaObj == null)
        {
            return;
        }
        int areaCount = CapsConfig.MapAreaEndStageArray == null ? 1 : CapsConfig.MapAreaEndStageArray.Length;
        int nextFirst = GetAreaLastStage(m_curMapIndex) + 1;
        bool nextOpen = m_curMapIndex < areaCount - 1 && nextFirst <= CapsConfig.TotalStageCount && IsStageOpen(nextFirst);
        Transform next = m_curMapAreaObj.transform.Find("PortalNext");
        next.localPosition = GetStagePosition(Mathf.Max(0, m_mapStages.Length - 1)) + new Vector3(0f, 110f, 0f);
        next.gameObject.SetActive(nextOpen);
        m_curMapAreaObj.transform.Find("PortalPrev").gameObject.SetActive(m_curMapIndex > 0);
    }

    #endregion

    #region Stages

    /// <summary>The stage has been reached and no blocker holds it back.</summary>
    bool IsStageOpen(int stageNum)
    {
        return stageNum >= 1 && stageNum <= LocalUser.Current.StageAvailableCount && stageNum <= CapsConfig.TotalStageCount && GetBlockerState(stageNum) != BlockerState.Available;
    }

    /// <summary>
    /// The state of the blocker that holds back the stage: Passed when there is none. A blocker is
    /// reached when the stage before it is; it counts as passed once unlocked or once its stage was
    /// played through.
    /// </summary>
    BlockerState GetBlockerState(int blockStage)
    {
        bool isBlocker = false;
        foreach (var blocker in CapsConfig.Blockers)
        {
            if (blocker.Stage == blockStage)
            {
                isBlocker = true;
                break;
            }
        }
        if (!isBlocker || blockStage <= DB.GetInt(PassedBlockerKey, 0) || LocalUser.Current.FinishedStageCount >= blockStage)
        {
            return BlockerState.Passed;
        }
        if (LocalUser.Current.StageAvailableCount >= blockStage || LocalUser.Current.FinishedStageCount >= blockStage - 1)
        {
            return BlockerState.Available;
        }
        return BlockerState.Locked;
    }

    /// <summary>The stage the head stands on: the highest open stage.</summary>
    int GetHeadTargetStage()
    {
        int stage = Mathf.Min(LocalUser.Current.StageAvailableCount, CapsConfig.TotalStageCount);
        while (stage > 1 && !IsStageOpen(stage))
        {
            stage--;
        }
        return Mathf.Max(1, stage);
    }

    /// <summary>Redraws every stage, blocker, riddle and portal of the current area.</summary>
    void RefreshArea()
    {
        if (m_curMapAreaObj == null)
        {
            return;
        }
        for (int i = 0; i < m_mapStages.Length; i++)
        {
            DrawStage(GetAreaFirstStage(m_curMapIndex) + i);
        }
        var blockers = CapsConfig.MapBlockers[m_curMapIndex];
        for (int i = 0; i < blockers.Count; i++)
        {
            Transform blockerObj = m_curMapAreaObj.transform.Find("Blockers/Blocker" + (i + 1));
            blockerObj.gameObject.SetActive(true);
            RefreshCurrentBlocker(blockerObj, blockers[i].Stage, GetBlockerState(blockers[i].Stage));
        }
        RefreshRiddles();
        RefreshPortals();
        Transform comingSoon = m_curMapAreaObj.transform.Find("ComingSoon");
        bool lastArea = CapsConfig.MapAreaEndStageArray == null || m_curMapIndex >= CapsConfig.MapAreaEndStageArray.Length - 1;
        comingSoon.localPosition = GetStagePosition(Mathf.Max(0, m_mapStages.Length - 1)) + new Vector3(0f, 110f, 0f);
        comingSoon.gameObject.SetActive(lastArea && LocalUser.Current.FinishedStageCount >= CapsConfig.TotalStageCount);
        if (comingSoon.gameObject.activeSelf)
        {
            UIButton button = comingSoon.GetComponent<UIButton>();
            if (button != null && button.onClick.Count == 0)
            {
                comingSoon.gameObject.AddChildComponentMouseClick(OnComingSoonClicked);
            }
        }
        SetStageHelp(!IsMoving());
    }

    /// <summary>Redraws one stage point and the riddle markers that the stage opens.</summary>
    public void RefreshStage(int stageNum)
    {
        if (!DrawStage(stageNum))
        {
            return;
        }
        if (GameEnviroment.Instance.EnableRiddleStage && RiddleManager.Singleton != null)
        {
            for (int level = 1; level <= RiddleManager.Singleton.GetRiddleTotoalCount(); level++)
            {
                if (RiddleManager.Singleton.GetOpenStage(level) == stageNum)
                {
                    RefreshRiddle(level);
                }
            }
        }
    }

    /// <summary>Draws one stage point: its sprite, and whether it is open and the current one. False when it is not drawn.</summary>
    bool DrawStage(int stageNum)
    {
        if (m_curMapAreaObj == null || GetMapAreaIndex(stageNum) != m_curMapIndex)
        {
            return false;
        }
        int index = GetIndexFromStageNum(stageNum);
        if (index < 0 || index >= m_mapStages.Length)
        {
            return false;
        }
        Transform stageTrans = m_mapStages[index];
        if (m_hiddenStages.Contains(stageNum))
        {
            if (!IsStageOpen(stageNum))
            {
                return false;
            }
            m_hiddenStages.Remove(stageNum);
        }
        stageTrans.gameObject.SetActive(true);
        if (IsStageOpen(stageNum))
        {
            RefreshStageSprites(stageNum, stageTrans);
        }
        else
        {
            stageTrans.FindComponent<MeshAtlas>("Point").spriteName = "MapPointLock";
        }
        stageTrans.Find("Current").gameObject.SetActive(stageNum == GetHeadTargetStage() && stageNum == LocalUser.Current.StageAvailableCount);
        return true;
    }

    /// <summary>Sets the sprite of an open stage's point.</summary>
    public virtual void RefreshStageSprites(int stageNum, Transform stageTrans)
    {
        stageTrans.FindComponent<MeshAtlas>("Point").spriteName = "MapPoint";
    }

    /// <summary>Shows the pointer over the current stage, or hides it.</summary>
    protected void SetStageHelp(bool show)
    {
        if (m_stageHelp == null)
        {
            return;
        }
        int stage = GetHeadTargetStage();
        bool onThisArea = m_curMapAreaObj != null && GetMapAreaIndex(stage) == m_curMapIndex && !m_hiddenStages.Contains(stage);
        m_stageHelp.gameObject.SetActive(show && onThisArea && stage == LocalUser.Current.StageAvailableCount);
        if (onThisArea)
        {
            m_stageHelp.localPosition = GetStagePosition(GetIndexFromStageNum(stage)) + new Vector3(0f, 60f, 0f);
        }
    }

    /// <summary>Shows a newly opened stage that was hidden; the game's controller adds its sound and help.</summary>
    protected virtual void PlayStageDisplayEffect(int stage)
    {
        if (GetMapAreaIndex(stage) != m_curMapIndex)
        {
            return;
        }
        int index = GetIndexFromStageNum(stage);
        if (index >= 0 && index < m_mapStages.Length)
        {
            m_hiddenStages.Remove(stage);
            m_mapStages[index].gameObject.SetActive(true);
        }
    }

    /// <summary>Called after a new area is built, before it is drawn.</summary>
    public virtual void OnChangeMapArea(int index)
    {
    }

    /// <summary>Plays the effect over a stage that has just opened.</summary>
    public virtual void ShowStageEffect(int num)
    {
    }

    #endregion

    #region Blockers

    /// <summary>Draws a blocker's own sprite; the game's controller switches its parts by state.</summary>
    protected virtual void RefreshCurrentBlocker(Transform blocktrans, int blockStage, BlockerState state)
    {
        MeshAtlas sprite = blocktrans.GetComponent<MeshAtlas>();
        if (sprite != null)
        {
            sprite.spriteName = "Block" + (CapsConfig.Blockers.FindIndex(p => p.Stage == blockStage) + 1);
        }
    }

    void OnBlockerClicked(int blockStage)
    {
        if (!CanClickMap() || GetBlockerState(blockStage) != BlockerState.Available)
        {
            return;
        }
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("BoardIn");
        }
        if (blockStage > CapsConfig.TotalStageCount)
        {
            OnComingSoonClicked();
            return;
        }
        GlobalVars.CurBlockerIndex = CapsConfig.Blockers.FindIndex(p => p.Stage == blockStage);
        GlobalVars.CurStageNum = blockStage;
        int stars = LocalUser.Current.StageStars.Take(LocalUser.Current.StageAvailableCount).Sum();
        if (stars >= CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlockComplete>());
        }
        else
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIBlocker>());
        }
    }

    void OnComingSoonClicked()
    {
        if (!CanClickMap())
        {
            return;
        }
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComeingSoon>());
    }

    /// <summary>
    /// Passes the blocker GlobalVars.CurBlockerIndex: it opens with its flash, and the head goes on
    /// to the stage it held back, into the next area if that is where the stage is.
    /// </summary>
    public void UnlockBlocker()
    {
        int blockStage = CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage;
        DB.SetInt(PassedBlockerKey, Mathf.Max(blockStage, DB.GetInt(PassedBlockerKey, 0)));
        OpenBlock();
        RefreshArea();
        StartHeadMove();
    }

    /// <summary>Plays the opening of a blocker.</summary>
    public virtual void OpenBlock()
    {
    }

    #endregion

    #region Riddles

    /// <summary>Puts a marker for each riddle level whose opening stage is on this area.</summary>
    void RefreshRiddles()
    {
        m_riddleTimes.Clear();
        if (!GameEnviroment.Instance.EnableRiddleStage || RiddleManager.Singleton == null || m_curMapAreaObj == null)
        {
            return;
        }
        for (int level = 1; level <= RiddleManager.Singleton.GetRiddleTotoalCount(); level++)
        {
            RefreshRiddle(level);
        }
    }

    /// <summary>Builds the marker of one riddle level anew beside its opening stage, when that stage is on this area.</summary>
    void RefreshRiddle(int level)
    {
        int openStage = RiddleManager.Singleton.GetOpenStage(level);
        if (GetMapAreaIndex(openStage) != m_curMapIndex)
        {
            return;
        }
        Transform template = m_curMapAreaObj.transform.Find("Riddles/Riddle");
        // The marker's place is built anew, so the old marker and pointer go with the old one.
        Transform old = template.parent.Find("Riddle" + level);
        if (old != null)
        {
            old.name = "RiddleRemoved";
            UnityEngine.Object.Destroy(old.gameObject);
        }
        m_riddleTimes.Remove(level);
        GameObject anchorObj = UnityEngine.Object.Instantiate(template.gameObject, template.parent);
        anchorObj.name = "Riddle" + level;
        anchorObj.transform.localPosition = GetStagePosition(Mathf.Clamp(GetIndexFromStageNum(openStage), 0, Mathf.Max(0, m_mapStages.Length - 1))) + new Vector3(100f, 0f, 0f);
        anchorObj.transform.localScale = Vector3.one;
        anchorObj.SetActive(true);
        anchorObj.AddChildComponentMouseClick(() => OnRiddleClicked(level));
        Transform anchor = anchorObj.transform;
        TimeNumber3D time = RefreshRiddleStage(anchor, level);
        if (time != null)
        {
            m_riddleTimes[level] = time;
        }
        // The pointer shows on a riddle that can be opened until it is clicked once.
        if (RiddleManager.Singleton.GetLevelState(level) == RiddleManager.LevelState.CAN_OPEN && DB.GetInt("RiddleMapPoint" + level, 0) == 0 && anchor.childCount > 0)
        {
            RefreshRiddleFTUE(anchor.GetChild(anchor.childCount - 1), openStage);
        }
        else
        {
            RefreshRiddleFTUE(anchor.childCount > 0 ? anchor.GetChild(anchor.childCount - 1) : anchor, -1);
        }
    }

    void OnRiddleClicked(int level)
    {
        if (!CanClickMap())
        {
            return;
        }
        DB.SetInt("RiddleMapPoint" + level, 1);
        RiddleManager.Singleton.OnRiddleStageClick(level);
    }

    /// <summary>Clears a riddle marker's place; the game's controller builds the marker for its state.</summary>
    public virtual TimeNumber3D RefreshRiddleStage(Transform parent, int level)
    {
        return null;
    }

    /// <summary>Shows (stage is the riddle's opening stage) or removes (stage -1) the pointer at a riddle.</summary>
    public virtual void RefreshRiddleFTUE(Transform riddle, int stage)
    {
    }

    #endregion

    #region Clicks and moves

    bool CanClickMap()
    {
        return GlobalVars.CurAppFlow == TAppFlow.Map && !IsMoving() && LoginState.Instance != null && LoginState.Instance.GetPopUpWindow() == null;
    }

    /// <summary>
    /// A click on a stage point. Stage 0 stands for the stage clicked last (GlobalVars.CurStageNum).
    /// A stage behind a reached blocker opens the blocker; a locked stage does nothing.
    /// </summary>
    public void OnStageClicked(int stageNum)
    {
        if (stageNum == 0)
        {
            stageNum = GlobalVars.CurStageNum;
        }
        if (!CanClickMap())
        {
            return;
        }
        if (GetBlockerState(stageNum) == BlockerState.Available)
        {
            OnBlockerClicked(stageNum);
            return;
        }
        if (!IsStageOpen(stageNum))
        {
            return;
        }
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("BoardIn");
        }
        ClickStage(stageNum);
    }

    /// <summary>Opens the stage's info to play it, or the window for more hearts when there are none.</summary>
    public void ClickStage(int stageNum)
    {
        if (!IsStageOpen(stageNum))
        {
            return;
        }
        GlobalVars.CurStageNum = stageNum;
        if (HeartManager.HeartCount <= 0)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            return;
        }
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    /// <summary>Scrolls the map to the stage, changing the area first when it is on another, then runs the callback.</summary>
    public void MoveToStage(int stageNum, Action callback = null)
    {
        if (m_map3DObj == null)
        {
            ShowMapObj();
        }
        stageNum = Mathf.Clamp(stageNum, 1, Mathf.Max(1, CapsConfig.TotalStageCount));
        int mapIndex = GetMapAreaIndex(stageNum);
        if (mapIndex != m_curMapIndex)
        {
            ChangeMapArea(mapIndex);
        }
        HeadMoveFlow = MoveFlow.MoveMap;
        StartMove(m_areas, m_areas.localPosition, GetScrollPosition(stageNum), MoveMapTime, () =>
        {
            HeadMoveFlow = MoveFlow.None;
            if (callback != null)
            {
                callback();
            }
        });
    }

    Vector3 GetScrollPosition(int stageNum)
    {
        int index = Mathf.Clamp(GetIndexFromStageNum(stageNum), 0, Mathf.Max(0, m_mapStages.Length - 1));
        return new Vector3(0f, ViewStageY - Screen.height / 2f - GetStagePosition(index).y, 0f);
    }

    void ScrollTo(int stageNum)
    {
        m_areas.localPosition = GetScrollPosition(stageNum);
    }

    Vector3 GetHeadPosition(int stageNum)
    {
        return GetStagePosition(Mathf.Clamp(GetIndexFromStageNum(stageNum), 0, Mathf.Max(0, m_mapStages.Length - 1))) + new Vector3(HeadXOffset, HeadYOffset, HeadZOffset);
    }

    /// <summary>Puts the head on its stage when that is on the shown area, else hides it.</summary>
    void PlaceHead()
    {
        if (m_head == null)
        {
            return;
        }
        bool onThisArea = m_headStage > 0 && GetMapAreaIndex(m_headStage) == m_curMapIndex;
        m_head.gameObject.SetActive(onThisArea);
        if (onThisArea)
        {
            m_head.localPosition = GetHeadPosition(m_headStage);
        }
    }

    /// <summary>
    /// Brings the head to the highest open stage. When the player has got further since the head
    /// was last placed (or the save asks for it after a pass), the head walks there, flying into the
    /// new area when the stage is on another, and the stage then opens with its effects.
    /// </summary>
    void StartHeadMove()
    {
        if (IsMoving() || m_map3DObj == null)
        {
            return;
        }
        int target = GetHeadTargetStage();
        int from = m_headStage;
        if (from == 0 && LocalUser.Current.NeedMoveHeadToNextStage == 1 && target > 1)
        {
            from = target - 1;
        }
        if (from == 0 || from >= target)
        {
            m_headStage = target;
            if (GetMapAreaIndex(target) != m_curMapIndex)
            {
                ChangeMapArea(GetMapAreaIndex(target));
            }
            PlaceHead();
            ScrollTo(target);
            return;
        }

        SetStageHelp(false);
        Action arrive = () =>
        {
            m_headStage = target;
            HeadMoveFlow = MoveFlow.None;
            LocalUser.Current.NeedMoveHeadToNextStage = 0;
            DB.SetInt("NeedMoveHeadToNextStage", 0);
            PlaceHead();
            ShowStageEffect(target);
            PlayStageDisplayEffect(target);
            RefreshArea();
            CheckPopUpWindow();
        };
        if (GetMapAreaIndex(from) != GetMapAreaIndex(target))
        {
            m_headStage = target;
            ChangeMapArea(GetMapAreaIndex(target));
            HideAreaStages();
            HeadMoveFlow = MoveFlow.FlyBird;
            m_head.gameObject.SetActive(true);
            Vector3 to = GetHeadPosition(target);
            StartMove(m_head, to + new Vector3(0f, Screen.height / 2f, 0f), to, FlyBirdTime, arrive);
        }
        else
        {
            m_headStage = from;
            if (GetMapAreaIndex(from) != m_curMapIndex)
            {
                ChangeMapArea(GetMapAreaIndex(from));
            }
            PlaceHead();
            HeadMoveFlow = MoveFlow.MoveHead;
            StartMove(m_head, GetHeadPosition(from), GetHeadPosition(target), MoveHeadTime, arrive);
        }
        ScrollTo(target);
    }

    void StartMove(Transform trans, Vector3 from, Vector3 to, float duration, Action done)
    {
        m_moveTrans = trans;
        m_moveFrom = from;
        m_moveTo = to;
        m_moveStartTime = Timer.GetSysTimeSinceStartUp();
        m_moveDuration = duration;
        m_moveDone = done;
        trans.localPosition = from;
    }

    void UpdateMove()
    {
        if (m_moveTrans == null)
        {
            return;
        }
        float t = m_moveDuration <= 0f ? 1f : (Timer.GetSysTimeSinceStartUp() - m_moveStartTime) / m_moveDuration;
        m_moveTrans.localPosition = Vector3.Lerp(m_moveFrom, m_moveTo, t);
        if (t >= 1f)
        {
            Action done = m_moveDone;
            m_moveTrans = null;
            m_moveDone = null;
            if (done != null)
            {
                done();
            }
        }
    }

    #endregion

    #region Update and pop-ups

    void CheckPopUpWindow()
    {
        if (m_mapUI != null && GlobalVars.CurAppFlow == TAppFlow.Map && m_map3DObj != null && m_map3DObj.activeSelf)
        {
            m_mapUI.CheckPopUpWindow(HeadMoveFlow);
        }
    }

    /// <summary>Runs the moves, the riddle count-downs and, each time the pop-ups are all closed, the next queued pop-up.</summary>
    public void Update()
    {
        UpdateMove();

        if (m_riddleTimes.Count > 0 && Timer.GetSysTimeSinceStartUp() - m_lastRiddleTimeRefresh >= 1f)
        {
            m_lastRiddleTimeRefresh = Timer.GetSysTimeSinceStartUp();
            bool opened = false;
            foreach (var pair in m_riddleTimes)
            {
                int left = RiddleManager.Singleton.GetCountDownLeftTime(pair.Key);
                pair.Value.SetSecond(left);
                opened |= left <= 0;
            }
            if (opened)
            {
                RefreshRiddles();
            }
        }

        OnUpdate();

        bool hasPopUp = LoginState.Instance != null && LoginState.Instance.GetPopUpWindow() != null;
        if (!hasPopUp && (m_hadPopUpWindow || GlobalVars.InMapNeedPopWindowQueue.Count > 0) && !IsMoving())
        {
            CheckPopUpWindow();
        }
        m_hadPopUpWindow = hasPopUp;
    }

    /// <summary>Called every frame for the game's own effects.</summary>
    protected virtual void OnUpdate()
    {
    }

    #endregion
}
