/*
 * Bottom-anchored window that shows the current riddle stage's rewards as a grid of icons, shown
 * unlocked for rewards already won, plus a star count and a progress bar. Refresh rebuilds the
 * grid from a hidden template each time the window is shown, and OnHide destroys the clones.
 * RefreshStar and ShowDark are separate public entry points.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIRiddleBottom : UIWindow
{
    private Transform[] m_items;
    private UILabel m_starTxt;
    private List<GameRewards.RewardValue> m_rewards;
    private Transform m_dark;

    private UISprite m_progress;

    private int[] m_boxRewardCount;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    public override void OnCreate()
    {
        base.OnCreate();

        // adapt
        float scale = BaseApplication.BaseSingleton.Height / 1136f;
        this.mUIObject.transform.localScale = new Vector3(scale, scale, scale);

        this.m_starTxt = this.GetChildComponent<UILabel>("StarTxt");
        this.m_dark = this.GetChildComponent<Transform>("DarkScreen");

        this.m_progress = this.GetChildComponent<UISprite>("Progress");
    }

    public override void OnShow()
    {
        base.OnShow();
        this.Refresh();
    }

    public override void OnHide()
    {
        base.OnHide();
        this.DestroyItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    public void Refresh()
    {
        this.DestroyItems();

        // Items
        Transform itemTrans = this.GetChildComponent<Transform>("ItemTrans");
        // The template stays hidden; only its clones are shown.
        itemTrans.gameObject.SetActive(false);
        this.m_rewards = RiddleManager.Singleton.GetStageRewards();
        this.m_items = new Transform[this.m_rewards.Count];

        for (int i = 0; i < this.m_rewards.Count; ++i)
        {
            GameObject item = GameObject.Instantiate(itemTrans.gameObject);
            item.transform.parent = itemTrans.parent;
            item.transform.localScale = Vector3.one;
            // Four columns 120 apart and rows 140 apart: item 5 goes to column 1, row 1, at (-60,
            // -70).
            item.transform.localPosition = new Vector3(-180 + i % 4 * 120, 70 - i / 4 * 140);
            item.SetActive(true);
            this.m_items[i] = item.transform;
        }

        // Holds running totals of rewards per box: boxes with 2, 3 and 1 rewards give [2, 5, 6],
        // so entry k-1 is the number of rewards in the first k boxes.
        this.m_boxRewardCount = new int[RiddleManager.Singleton.GetCurStageRewardCount()];
        int sum = 0;
        for (int i = 1; i <= RiddleManager.Singleton.GetCurStageRewardCount(); ++i)
        {
            sum += RiddleManager.Singleton.GetBoxRewards(i).Count;
            this.m_boxRewardCount[i - 1] = sum;
        }


        
        int progress=0;
        // With k boxes opened, the first m_boxRewardCount[k-1] items show as won; with none
        // opened, progress stays 0 and every item shows as locked.
        if (RiddleManager.Singleton.GetCurrentRewardProgress() != 0)
        {
            //本来是0而且以下会是0-1
            //表示数组的第几个宝箱还没有开
            progress = this.m_boxRewardCount[RiddleManager.Singleton.GetCurrentRewardProgress() - 1];
        }

        for (int i = 0; i < this.m_items.Length; ++i)
        {
            if (i < progress)
            {
                this.RefreshUnlocked(i);
            }
            else
            {
                this.RefreshLocked(i);
            }
        }
    }

    public void RefreshStar()
    {
        // Star
        int star1;
        int star2;
        int star3;
        RiddleManager.Singleton.GetSubLevelStar(RiddleManager.Singleton.CurStageNum, out star1, out star2, out star3);
        int userStar = star1 + star2 + star3;
        // The total is fixed at 9 stars for the three sub-levels, so 6 stars fill the bar to 6/9 ≈
        // 0.67.
        int totalStar = 9;
        this.m_starTxt.text = string.Format("{0}/{1}", userStar, totalStar);
        this.m_progress.fillAmount = userStar * 1.0f / totalStar;
    }

    private void DestroyItems()
    {
        if (this.m_items == null)
        {
            return;
        }

        for (int i = 0; i < this.m_items.Length; ++i)
        {
            GameObject.Destroy(this.m_items[i].gameObject);
        }

        // Set to null so that a second call, such as Refresh after OnHide, does nothing.
        this.m_items = null;
    }

    private void RefreshUnlocked(int index)
    {
        UniIcon icon = UI_Extensions.FindChild<UniIcon>(this.m_items[index], "ItemIcon");
        // A reward type not listed leaves the icon as the template had it.
        switch (this.m_rewards[index].Type)
        {
            case GameRewardType.Gold:
                icon.SetIcon("UISingle:" + "BoxGold", false);
                break;
            case GameRewardType.Item:
                icon.SetIcon("UISingle:" + this.m_rewards[index].ItemId.ToString(), false);
                break;
            case GameRewardType.PetPoint:
                icon.SetIcon("UISingle:" + "BoxPetPoint", false);
                break;
        }
    }

    private void RefreshLocked(int index)
    {
        UniIcon icon = UI_Extensions.FindChild<UniIcon>(this.m_items[index], "ItemIcon");
        icon.SetIcon("UISingle:" + "BoxNoItem", false);
    }

    public void ShowDark(bool b)
    {
        this.m_dark.gameObject.SetActive(b);
    }
}
