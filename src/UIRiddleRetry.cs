/*
 * Popup listing every riddle stage as a row built from one template Item, with a play button, a
 * star fraction and a panel for the stage's state cloned from the Riddles templates. OnCreate
 * builds the rows once and OnShow refreshes each one. Rows in the OPENING state register their
 * countdown in m_refreshTime, which OnUpdate ticks every frame and OnHide clears. RefreshRiddle
 * and its helpers are static and take the target list as a parameter.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRiddleRetry : UIWindow
{
    private UIScrollView m_list;//里面全部是假的，只有一个item，然后实例化几个
    private Transform m_riddles;
    private List<Transform> m_items = new List<Transform>();

    /// <summary>
    /// Pairs a countdown widget with the 1-based stage level it shows.
    /// </summary>
    public struct RefreshTime
    {
        public TimeNumber time;
        public int level;
    }

    private List<RefreshTime> m_refreshTime = new List<RefreshTime>();

    public override void OnCreate()
    {
        base.OnCreate();

        this.m_list = this.GetChildComponent<UIScrollView>("List");
        this.m_riddles = this.GetChildComponent<Transform>("Riddles");
        Transform item = this.m_list.transform.Find("Item");
        float itemY = item.localPosition.y;
        this.m_items.Add(item);
        // Row 0 reuses the template itself; each later row is a clone placed 160 units lower, so
        // row 2 sits at itemY - 320.
        for (int i = 0; i < RiddleManager.Singleton.GetRiddleTotoalCount(); i++)
        {
            if (i != 0)
            {
                GameObject newitem = GameObject.Instantiate(item.gameObject);
                newitem.transform.parent = this.m_list.transform;
                newitem.transform.localPosition = item.localPosition;
                newitem.transform.localScale = Vector3.one;
                UI_Extensions.LocalPositionY(newitem.transform, itemY - i * 160);
                this.m_items.Add(newitem.transform);
            }

            UIButton play = UI_Extensions.FindChild<UIButton>(this.m_items[i], "PlayBtn");
            UIButton playEnabled = UI_Extensions.FindChild<UIButton>(this.m_items[i], "Play2Btn");
            // A copy is made each iteration because a for loop has one shared variable; capturing
            // i directly would give every click the final value.
            int index = i;
            // Both play buttons open the same stage.
            UIToolkits.AddChildComponentMouseClick(play.gameObject, () => this.OnPlayClick(index));
            UIToolkits.AddChildComponentMouseClick(playEnabled.gameObject, () => this.OnPlayClick(index));
        }

        this.AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(justClose: true);
        });
    }
    public override void OnShow()
    {
        base.OnShow();
        // The list cannot scroll while the UIFTUE window is visible.
        this.m_list.enabled = !UIWindowManager.Singleton.IsVisible<UIFTUE>();

        for (int i = 0; i < this.m_items.Count; ++i)
        {
            this.Refresh(i);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Cleared because each OnShow's Refresh calls add the OPENING rows again; keeping old
        // entries would duplicate them.
        m_refreshTime.Clear();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        for (int i = 0; i < this.m_refreshTime.Count; ++i)
        {
            // rt is a struct copy, but its TimeNumber is a component reference, so SetSecond
            // updates the real widget.
            RefreshTime rt = m_refreshTime[i];
            rt.time.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime(this.m_refreshTime[i].level));
        }
    }

    public void Refresh(int index)
    {
        Transform item = this.m_items[index];

        UIButton play = UI_Extensions.FindChild<UIButton>(item, "PlayBtn");
        NumberDrawer number = UI_Extensions.FindChild<NumberDrawer>(item, "NumberId");
        FractionNumber starNumber = UI_Extensions.FindChild<FractionNumber>(item, "NumberStar");
        Transform riddle = UI_Extensions.FindChild<Transform>(item, "Riddle");

        // RiddleManager counts stages from 1 while rows count from 0, hence index + 1 here and
        // below.
        RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(index + 1);

        // Level Number
        number.SetNumberRapid(index + 1);

        // Status
        if (state != RiddleManager.LevelState.NOT_ARRIVED)
        {
            play.isEnabled = true;
        }
        else
        {
            play.isEnabled = false;
        }

        // Star Number
        int star1;
        int star2;
        int star3;
        RiddleManager.Singleton.GetSubLevelStar(index + 1, out star1, out star2, out star3);
        int riddleStar = star1 + star2 + star3;
        int totalStar = 9;

        // Numerals are red until all 9 stars of the stage's sub-levels are earned, and green at 9.
        if (riddleStar < totalStar)
        {
            starNumber.NumeratorSurName = "RiddleProgressRedNum"; ;
        }
        else
        {
            starNumber.NumeratorSurName = "RiddleProgressGreenNum";
        }

        starNumber.SetNumber(riddleStar, totalStar);

        // Riddle
        NGUITools.DestroyChildren(riddle);

        // After the old panel is destroyed, this picks the template named Riddle plus the state's
        // integer value, so each state needs a matching child under Riddles; if none matches, Find
        // returns null and the next line throws.
        Transform riddlePrefab = this.m_riddles.Find("Riddle" + (int)state);
        GameObject riddleNew = GameObject.Instantiate(riddlePrefab.gameObject);
        riddleNew.transform.parent = riddle;
        riddleNew.transform.localPosition = Vector3.zero;
        riddleNew.transform.localScale = Vector3.one;
        riddleNew.SetActive(true);
        RefreshRiddle(riddleNew.transform, this.m_refreshTime, state, index);
    }

    private void OnPlayClick(int index)
    {
        // The popup closes only when RiddleManager accepts the stage click.
        if (RiddleManager.Singleton.OnRiddleStageClick(index + 1))
        {
            LoginState.Instance.ClosePopUpWindow(justClose: true);
        }
    }

    public static void RefreshRiddle(Transform riddle, List<RefreshTime> refreshTimeList, RiddleManager.LevelState state, int index)
    {
        // CAN_NOT_OPEN and CAN_OPEN share the star panel and differ only in its text; any state
        // not listed leaves the cloned panel as it is.
        switch (state)
        {
            case RiddleManager.LevelState.NOT_ARRIVED:
                RefreshRiddleNotArrived(riddle, index);
                break;
            case RiddleManager.LevelState.LOCKED:
                RefreshRiddleProgress(riddle, index);
                break;
            case RiddleManager.LevelState.CAN_NOT_OPEN:
                RefreshRiddleStar(riddle, index);
                RefreshRiddleCanGet(riddle, false);
                break;
            case RiddleManager.LevelState.CAN_OPEN:
                RefreshRiddleStar(riddle, index);
                RefreshRiddleCanGet(riddle, true);
                break;
            case RiddleManager.LevelState.OPENING:
                RefreshRiddleTime(riddle, refreshTimeList, index);
                break;
        }
    }

    private static void RefreshRiddleNotArrived(Transform riddle, int index)
    {
        UILabel riddleTxt = UI_Extensions.FindChild<UILabel>(riddle, "UnlockLevelTxt");
        riddleTxt.text = string.Format(Localization.Get("UIRiddleUnlockLevel"), RiddleManager.Singleton.GetOpenStage(index + 1));
    }

    private static void RefreshRiddleProgress(Transform riddle, int index)
    {
        FractionNumber progress = UI_Extensions.FindChild<FractionNumber>(riddle, "NumberProgress");
        // RiddleProgress is indexed by the 0-based row and shown out of SUB_LEVEL_COUNT.
        progress.SetNumber(LocalUser.Current.RiddleProgress[index], RiddleManager.SUB_LEVEL_COUNT);
    }

    private static void RefreshRiddleStar(Transform riddle, int index)
    {
        FractionNumber starNumber = UI_Extensions.FindChild<FractionNumber>(riddle, "NumberStar");
        int userStar = LocalUser.Current.TotalStar;
        int riddleStar = RiddleManager.Singleton.GetTotalStar(index + 1);

        // Compares the player's total stars across the game with the star requirement of this
        // stage; falling short shows red.
        if (userStar < riddleStar)
        {
            starNumber.NumeratorSurName = "RiddleProgressRedNum"; ;
        }
        else
        {
            starNumber.NumeratorSurName = "RiddleProgressGreenNum";
        }
        starNumber.SetNumber(userStar, riddleStar);
    }

    private static void RefreshRiddleCanGet(Transform riddle, bool canOpen)
    {
        UILabel unlockTxt = UI_Extensions.FindChild<UILabel>(riddle, "UnlockTxt");
        if (canOpen)
        {
            unlockTxt.text = Localization.Get("UIRiddleRetryCanOpen");
        }
        else
        {
            unlockTxt.text = Localization.Get("UIRiddleRetryNotEnoughStar");
        }
    }

    private static void RefreshRiddleTime(Transform riddle, List<RefreshTime> refreshTimeList, int index)
    {
        TimeNumber time = UI_Extensions.FindChild<TimeNumber>(riddle, "NumberTime");
        time.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime(index + 1));

        RefreshTime rt;
        // Every call appends, so the list gains one entry per OPENING row refresh until OnHide
        // clears it.
        rt.level = index + 1;
        rt.time = time;
        refreshTimeList.Add(rt);
    }
}
