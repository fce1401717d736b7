/*
 * Collects gold and items that a player gains into up to eight numbered slots and shows them in a
 * single popup. AppendItem and AppendGold fill the slots in order through m_freeIndex, and
 * ShowItems shows only the used slots. OnBack flies the items and gold to the HUD, then closes the
 * popup. OnHide clears the collected state and runs the callback once.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UINewItem : UIWindow {
	
	Transform m_goldFrom;
    Transform m_goldTo;

    /// <summary>
    /// One window instance shared through the static methods.
    /// </summary>
    static UINewItem m_instance;

	/// <summary>
	/// Item to accumulated count, and item to its slot index; both are cleared in OnHide.
	/// </summary>
	Dictionary<PurchasedItem, int> m_getItemMap = new Dictionary<PurchasedItem, int>();
	Dictionary<PurchasedItem, int> m_itemIndexMap = new Dictionary<PurchasedItem, int>();
	int m_addGold = 0;

    List<Transform> m_items = new List<Transform>();
    List<Transform> m_froms = new List<Transform>();
    /// <summary>
    /// Next unused slot; also the number of slots ShowItems activates.
    /// </summary>
    int m_freeIndex = 0;
	int m_goldIndex = 0;
	System.Action m_callback;
    UIButton m_okBtn;

    public UINewItem()
        : base()
    {
    }
    public override void OnCreate()
    {
        m_instance = this;
        base.OnCreate();

        m_okBtn = GetChildComponent<UIButton>("OKBtn");
		this.AddChildComponentMouseClick("OKBtn", OnBack );
        for (int i = 0; i < 8; i++)
        {
            m_items.Add(GetChildComponent<Transform>("Item" + (i+1)));
        }
		Chinesization();
    }

	public void OnBack()
    {
        // Stays disabled until the next ShowItems re-enables it.
        m_okBtn.isEnabled = false;
		// Copied so the delayed coin add uses the amount at click time, even if OnHide resets
		// m_addGold first.
		int addGold = m_addGold;
		// With no items there is no fly callback to close the popup, so a 1-second timer closes it
		// instead.
		bool immediateClose = m_getItemMap.Count <=0;
		if(m_getItemMap.Count >0)
		{
			HudManager.Instance.PlayFlyItems( m_getItemMap.Keys.ToList() , m_froms, m_getItemMap.Values.ToList(),
			                                ()=>{
					Timer.AddDelayFunc(0.3f,()=>{
						Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
					});
			});
		}

		if (m_addGold > 0)
			HudManager.Instance.PlayFlyEffect( HudFlyEffect.Gold, m_goldFrom,m_addGold);
        Timer.AddDelayFunc(0.5f,()=>{
            LocalUser.Current.Coins += addGold;
        });
        
        
        
        
        
		if( immediateClose)
		{
			Timer.AddDelayFunc(1f,()=>{
					Match3Application.Singleton.mCurGameState.ClosePopUpWindow();
			});
		}
    }

	public static void AppendGold(int goldNum)
    {
        if (m_instance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
		LocalUser.Current.Coins -= m_instance.m_addGold + goldNum;

        // Gold takes a slot only on its first positive append; later calls reuse m_goldIndex, e.g.
        // 50 then 30 shows "x80" in one slot.
        if(m_instance.m_addGold == 0 && goldNum>0)
        {
			m_instance.m_goldIndex = m_instance.m_freeIndex;
            m_instance.m_goldFrom = m_instance.m_items[m_instance.m_goldIndex];
			m_instance.m_freeIndex ++;
		}

		m_instance.m_addGold += goldNum;
        UISprite icon = m_instance.m_items[m_instance.m_goldIndex].GetComponent<UISprite>();
		UILabel num = icon.transform.FindComponent<UILabel>("ItemNum");
		icon.spriteName = "BoxGold";
		num.text = "x" + m_instance.m_addGold;
    }


	public static void AppendItem(PurchasedItem item, int num, int timelimit = 0)
	{
		if (m_instance == null)
		{
			UIWindowManager.Singleton.CreateWindow<UINewItem>();
		}

		// Appending an item already listed adds to its count in the same slot; a new item takes
		// the next free slot, and only eight slots exist.
		if (m_instance.m_getItemMap.ContainsKey (item)) {
            m_instance.m_getItemMap[item] = m_instance.m_getItemMap[item] + num;
		} else {
			m_instance.m_getItemMap.Add(item,num);
            m_instance.m_itemIndexMap.Add(item, m_instance.m_freeIndex);
			m_instance.m_froms.Add(m_instance.m_items[m_instance.m_freeIndex]);
            m_instance.m_freeIndex ++;
		}

		UISprite icon = m_instance.m_items[m_instance.m_itemIndexMap[item]].GetComponent<UISprite>();
		UILabel numLabel = icon.transform.FindComponent<UILabel>("ItemNum");

		if(item == PurchasedItem.Item_InfiniteHeart)
		{
			// Infinite-heart sprites include the time limit in their name.
			icon.spriteName = item.ToString()+timelimit.ToString();
		}
		else
		{
			icon.spriteName = item.ToString();
		}

		numLabel.text = "x" + m_instance.m_getItemMap[item];
	}

    public override void OnHide()
    {
        base.OnHide();
		// m_goldIndex is not reset, but zeroing m_addGold makes the next AppendGold assign it
		// again.
		m_instance.m_itemIndexMap.Clear ();
		m_instance.m_froms.Clear ();
        m_instance.m_goldFrom = null;
		m_instance.m_addGold = 0;
        m_instance.m_freeIndex = 0;
        m_instance.m_getItemMap.Clear();

        if (m_callback != null)
            m_callback();
        // Cleared after the call so the callback runs at most once.
        m_callback = null;
    }

    public static void ShowItems(System.Action callback)
    {
        if (m_instance == null)
        {
			Debug.Log ("rowan--UINewItem--m_instance为空");
            UIWindowManager.Singleton.CreateWindow<UINewItem>();
        }
		Debug.Log ("rowan--UINewItem--不为空");

        m_instance.m_callback = callback;
		for (int i = 0; i < 8; i++) {
			// Shows slots below m_freeIndex, e.g. a value of 3 shows Item1 to Item3 and hides the
			// rest.
			m_instance.m_items [i].gameObject.SetActive (i < m_instance.m_freeIndex);
		}
		m_instance.m_okBtn.isEnabled = true;
		Debug.Log ("rowan--UINewItem--PopUpWindow");
        Match3Application.Singleton.mCurGameState.PopUpWindow(m_instance);
    }

	private void Chinesization()
	{
		// Sets fixed texts on the OK button label and the title label, found by path under Body.
		mUIObject.transform.Find("Body/OKBtn/FontTxt").GetComponent<UILabel>().text="确定";
		mUIObject.transform.Find("Body/Title/TitleLabel").GetComponent<UILabel>().text="新物品";
	}
}
