/*
 * Shows achievements from ArchivementManager in two tabs, Normal and Special, with one row per
 * achievement and a button to claim its reward. OnCreate makes a row for every entry of
 * ArchivementList from the Item template. RefreshAchivements fills rows for one type, claimable
 * ones first, and updates that tab's count badge. A successful claim plays a fly effect or adds an
 * item, then sets m_needRefreshList so that OnUpdate redraws the current tab on its next call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIArchivement : UIWindow
{
	private UIScrollView m_scrollview;
	private UIButton m_tab1;
	private UIButton m_tab2;
	private Transform m_item;
	private TweenPosition m_slidePos;
	private List<Transform> m_list = new List<Transform>();
	private UIButton m_currentTap;
	/// <summary>
	/// Set by a successful claim and cleared by OnUpdate after it redraws the m_ArchivementType
	/// list.
	/// </summary>
	private bool m_needRefreshList;
	private ArchivementType m_ArchivementType;
	public override void OnCreate()
	{
		base.OnCreate();
		m_scrollview = GetChildComponent<UIScrollView>("List");
		m_item = GetChildComponent<Transform>("Item");
		m_tab1 = GetChildComponent<UIButton>("TabBtn1");
		m_tab2 = GetChildComponent<UIButton>("TabBtn2");
		// The pool holds as many rows as the whole list, so either tab can show every achievement
		// of its type. Copies get the template's parent, scale and position and are moved later.
		for (int i = 0; i < ArchivementManager.Instance.ArchivementList.Count; i++)
		{
			GameObject item;
			if (i == 0)
			{
				item = m_item.gameObject;
			}
			else
			{
				Transform trans = GameObject.Instantiate(m_item.gameObject).transform;
				trans.parent = m_item.parent;
				trans.localScale = m_item.localScale;
				trans.localPosition = m_item.localPosition;
				item = trans.gameObject;
			}
			m_list.Add(item.transform);
		}

		AddChildComponentMouseClick("CancelBtn", delegate ()
		{
			LoginState.Instance.ClosePopUpWindow();
		});
		AddChildComponentMouseClick("TabBtn1", delegate ()
		{
			SelectTab(0);
		});
		AddChildComponentMouseClick("TabBtn2", delegate ()
		{
			SelectTab(1);
		});
		m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
	}

	public void SelectTab(int tabindex = 0)
	{
		Debug.Log("dbg--UIArchivement--SelectTab:" + tabindex);
		UIButton bt = null;

		if (tabindex == 0)
		{
			bt = m_tab1;
			RefreshAchivements(ArchivementType.Normal, m_tab1);
		}
		else if (tabindex == 1)
		{
			bt = m_tab2;
			RefreshAchivements(ArchivementType.Special, m_tab2);
		}

		if (m_currentTap != null && m_currentTap != bt)
		{
			UIButton currentBt = m_currentTap;
			TweenScale currentBtnScale = m_currentTap.GetComponent<TweenScale>();
			currentBtnScale.PlayReverse();
			EventDelegate.Set(currentBtnScale.onFinished, delegate ()
			{
				currentBt.enabled = true;
			});
		}
		m_currentTap = bt;
		var tabScale = bt.GetComponent<TweenScale>();
		bt.enabled = false;

		m_slidePos.ResetToBeginning();
		m_slidePos.from = m_slidePos.to;
		m_slidePos.to = new Vector3(bt.transform.localPosition.x, 77, bt.transform.localPosition.z);
		m_slidePos.PlayForward();
		EventDelegate.Set(m_slidePos.onFinished, delegate ()
		{
			tabScale.PlayForward();
		});
	}

	private void RefreshAchivements(ArchivementType type, UIButton tab)
	{
		m_scrollview.ResetPosition();
		// OrderByDescending on a bool puts claimable entries first. LINQ's sort is stable, so each
		// group keeps ArchivementList order.
		var archivementList = ArchivementManager.Instance.ArchivementList.Where(p => p.type == type).OrderByDescending(p => p.state == ArchivementState.CanGetReward).ToList();
		int count = archivementList.Count(p => p.state == ArchivementState.CanGetReward);
		UILabel lbl = UIToolkits.FindComponent<UILabel>(tab.transform, "Count");
		// The badge's parent object is hidden when nothing of this type can be claimed.
		if (count > 0)
		{
			lbl.transform.parent.gameObject.SetActive(true);
			lbl.text = count.ToString();
		}
		else
		{
			lbl.transform.parent.gameObject.SetActive(false);
		}

		for (int i = 0; i < ArchivementManager.Instance.ArchivementList.Count; i++)
		{
			if (archivementList.Count > i)
			{
				UIButton bt = UIToolkits.FindComponent<UIButton>(m_list[i], "GetRewardBtn");
				var data = archivementList[i];
				var saveType = type;
				// The handler is set anew on every refresh, with data and type captured per row;
				// the row's earlier handlers go, or a click would claim what the row held before.
				bt.onClick.Clear();
				UIToolkits.AddChildComponentMouseClick(bt.gameObject, delegate ()
				{
					GameRewards.RewardValue rewardValue = null;
					// GetArchivementReward reports whether the claim went through and hands back
					// the reward; nothing happens on false.
					if (ArchivementManager.Instance.GetArchivementReward(data.id, out rewardValue))
					{
						UISprite img = UIToolkits.FindComponent<UISprite>(UIButton.current.transform.parent, "RewardImg");
						if (rewardValue.Type == GameRewardType.Gold)
						{
							PaymentManager.CoinsEvent = "Achievement";
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, img, rewardValue.Value);
						}
						if (rewardValue.Type == GameRewardType.PetPoint)
						{
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, img, rewardValue.Value);
						}
						if (rewardValue.Type == GameRewardType.Item)
						{
							GameUserItemManager.ItemEvent = "Achievement";
							GameUserItemManager.Instance.AddItem(rewardValue.ItemId, rewardValue.Value, rewardValue.TimeLimit);
						}
						// The list is rebuilt on the next OnUpdate rather than inside this
						// handler, using the type captured for this row.
						m_needRefreshList = true;
						m_ArchivementType = saveType;
					}
				});
				// Rows sit 140 units apart below the template, so the third row (i = 2) is 280
				// below it.
				m_list[i].LocalPositionY(m_item.localPosition.y - 140 * i);
				RefreshItem(archivementList[i], m_list[i]);
			}
			else
			{
				m_list[i].gameObject.SetActive(false);
			}
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		// This sets the Special tab's count badge, which otherwise updates only when that tab is
		// drawn; SelectTab(0) then draws the Normal list.
		RefreshAchivements(ArchivementType.Special, m_tab2);
		SelectTab(0);
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		if (m_needRefreshList)
		{
			RefreshAchivements(m_ArchivementType, m_currentTap);
			m_needRefreshList = false;
		}
	}

	private void RefreshItem(ArchivementData data, Transform item)
	{
		item.gameObject.SetActive(true);

		// Up to five stars are shown, one per target. With several targets, star i lights once
		// currentProgress passes i, and the last star also lights when Finished. For three targets
		// and currentProgress 2, stars 0 and 1 light by the first test and star 2 only if
		// Finished. A single target's star lights only when Finished.
		for (int i = 0; i < 5; i++)
		{
			var star = UIToolkits.FindComponent<UISprite>(item, "star" + (i + 1));
			star.spriteName = "starComment1";
			if (data.targets.Count > i)
			{
				star.gameObject.SetActive(true);
				if (data.targets.Count > 1)
				{
					if (data.currentProgress > i)
					{
						star.spriteName = "starComment";
					}
					else if (data.currentProgress == data.targets.Count - 1 && data.state == ArchivementState.Finished)
					{
						star.spriteName = "starComment";
					}
					else
					{
						star.spriteName = "starComment1";
					}
				}
				else
				{
					if (data.state != ArchivementState.Finished)
					{
						star.spriteName = "starComment1";
					}
					else
					{
						star.spriteName = "starComment";
					}
				}
			}
			else
			{
				star.gameObject.SetActive(false);
			}
		}

		UIButton bt = UIToolkits.FindComponent<UIButton>(item, "GetRewardBtn");
		// Finished rows swap the claim button for the Done mark; otherwise the button shows but
		// accepts clicks only when CanGetReward.
		if (data.state != ArchivementState.Finished)
		{
			UIToolkits.FindComponent<UISprite>(item, "Done").gameObject.SetActive(false);
			bt.gameObject.SetActive(true);
			if (data.state == ArchivementState.CanGetReward)
			{
				bt.isEnabled = true;
			}
			else
			{
				bt.isEnabled = false;
			}
		}
		else
		{
			bt.gameObject.SetActive(false);
			UIToolkits.FindComponent<UISprite>(item, "Done").gameObject.SetActive(true);
		}

		UILabel countLbl = UIToolkits.FindComponent<UILabel>(item, "TargetCount");
		countLbl.gameObject.SetActive(true);

		// The description is looked up by the achievement id and filled with the target of the
		// current stage.
		UIToolkits.FindComponent<UILabel>(item, "CollectInfo").text = string.Format(Localization.Get("Archivement" + data.id.ToInt()), data.targets[data.currentProgress]);

		// The count shows getNum over the current target, with an extra colour tag on getNum when
		// the reward can be claimed.
		if (data.showProgress)
		{
			if (data.state == ArchivementState.CanGetReward)
			{
				countLbl.text = "[000000][34ab1e]" + data.getNum + "[-]/" + data.targets[data.currentProgress] + "[-]";
			}
			else
			{
				countLbl.text = "[000000]" + data.getNum + "/" + data.targets[data.currentProgress] + "[-]";
			}
		}
		else
		{
			countLbl.gameObject.SetActive(false);
		}

		UISprite targetBg = UIToolkits.FindComponent<UISprite>(item, "CollectImg");
		// The icon is kept 38 wide, with its height following from the aspect ratio.
		targetBg.MakePixelPerfect();
		targetBg.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
		targetBg.width = 38;
		targetBg.spriteName = data.targetImg;

		if(data.targetImg == "None")
		{
			UIToolkits.FindChild(targetBg.transform, "shadow").gameObject.SetActive(false);		
		}
		else
		{
			UIToolkits.FindChild(targetBg.transform, "shadow").gameObject.SetActive(true);
		}

		string icon = string.Empty;

		// The reward shown is the one for the current stage, picked with the same currentProgress
		// index as the target. Item rewards use the item id as the sprite name.
		var reward = data.rewards.Items[data.currentProgress];
		switch (reward.Type)
		{
			case GameRewardType.Gold:
				icon = "IconCoin";
				UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = icon;
				UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString();
				break;
			case GameRewardType.PetPoint:
				icon = "IconCP";
				UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = icon;
				UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString();
				break;
			case GameRewardType.Item:
				icon = reward.ItemId.ToString();
				UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = icon;
				UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString();
				break;
			default:
				break;
		}
	}
}
