/*
 * Runs a two-tab friend window. Tab 0 lists up to ten suggested players fetched from CloudStore,
 * each with a button that sends a friend request; tab 1 shows the user's own number id and takes
 * another player's number. OnCreate builds a fixed pool of hidden rows from the MessageItem
 * template and wires every button. ShowAddFriendUI opens the window, fetches the suggestions into
 * m_friendNominations, then picks tab 0 on success or tab 1 on failure. Row clicks map back to a
 * suggestion through the row's position in m_list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIAddFriend : UIWindow
{
	private UIButton m_tab1;
	private UIButton m_tab2;
	private UIButton m_addBtn;
	private Transform m_item;
	private TweenPosition m_slidePos;
	private UILabel m_userId;
	private UIInput m_numberIdTxt;
	private Transform m_addFrientTrnas;
	private Transform m_userTrans;
	private UIPanel m_userPanel;
	private BoxCollider m_userCollider;
	private UIButton m_currentTap;
	/// <summary>
	/// Row pool filled once in OnCreate; a row's index here is also its index into
	/// m_friendNominations.
	/// </summary>
	protected List<Transform> m_list = new List<Transform>();
	public override void OnCreate()
	{
		base.OnCreate();
		m_userPanel = GetChildComponent<UIPanel>("List");
		m_userCollider = GetChildComponent<BoxCollider>("List");
		m_userTrans = GetChildComponent<Transform>("Users");
		m_item = GetChildComponent<Transform>("MessageItem");
		m_tab1 = GetChildComponent<UIButton>("TabBtn1");
		m_tab2 = GetChildComponent<UIButton>("TabBtn2");
		m_numberIdTxt = GetChildComponent<UIInput>("NumberIdTxt");
		m_userId = GetChildComponent<UILabel>("UserID");
		m_addFrientTrnas = GetChildComponent<Transform>("AddFriend");
		m_addBtn = GetChildComponent<UIButton>("AddBtn");

		// Twenty rows are made, the first being the template itself and the rest copies. All start
		// hidden, and RefreshNominationFriends only ever shows rows among the first ten.
		for (int i = 0; i < 20; i++)
		{
			GameObject row;
			if (i == 0)
			{
				row = m_item.gameObject;
			}
			else
			{
				row = UIToolkits.Instantiate(m_item.gameObject);
			}
			row.gameObject.SetActive(false);
			UIButton bt = UIToolkits.FindComponent<UIButton>(row.transform, "HeartBtn");
			// The clicked row's index is found by looking up the button's parent in m_list, so the
			// heart button must sit directly under its row transform.
			UIToolkits.AddChildComponentMouseClick(bt.gameObject, delegate ()
			{
				OnAddFriend(m_list.IndexOf(bt.transform.parent));
			});
			UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<Transform>(row.transform, "SocialHead").gameObject, delegate ()
			{
				int index = m_list.IndexOf(UIButton.current.transform.parent);
				UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_friendNominations[index].UserId);
			});
			m_list.Add(row.transform);
		}
		AddChildComponentMouseClick("CancelBtn", delegate ()
		{
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
				 || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
			{
				Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
			}
			else
			{
				LoginState.Instance.ClosePopUpWindow();
			}
		});
		AddChildComponentMouseClick("AddBtn", delegate ()
		{
			// Only friends whose SocialPlateformId is null or empty count toward the limit of 20.
			if (CloudLoginManager.Instance.CurrentUser.Friends.Count(p => string.IsNullOrEmpty(p.SocialPlateformId)) >= 20)
			{
				InGameNoticeManager.Instance.AddNotice("you can't add more friends");
				return;
			}

			// A player who still needs to change name is sent to the rename window, and no request
			// is sent.
			if (LocalUser.Current.NeedChangeName())
			{
				UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIAddFriendChangeName"), delegate () { });
				return;
			}

			int numberId = 0;
			if (int.TryParse(m_numberIdTxt.value, out numberId))
			{
				if (numberId == CloudLoginManager.Instance.CurrentUser.NumberId)
				{
					InGameNoticeManager.Instance.AddNotice("you can't add yourself");
					return;
				}
				// Ids that parse but are 10000 or lower get the same AddFriendMsg4 notice as text
				// that does not parse.
				if (numberId > 10000)
				{
					InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg1"));
					// The button stays disabled until either the success or the failure callback
					// runs; both clear the input and enable it again.
					m_addBtn.isEnabled = false;
					CloudStore.Instance.SendAddGameFriendRequest(numberId, delegate ()
					{
						m_numberIdTxt.value = string.Empty;
						InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg2"));
						m_addBtn.isEnabled = true;
					}, delegate (string reason)
					{
						m_numberIdTxt.value = string.Empty;
						InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg3"));
						m_addBtn.isEnabled = true;
					});
				}
				else
				{
					InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg4"));
				}
			}
			else
			{
				InGameNoticeManager.Instance.AddNotice(Localization.Get("AddFriendMsg4"));
			}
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
		Debug.Log("dbg--UIAddFriend--SelectTab:" + tabindex);
		// Every tab selection passes false to WindowHelper.LoadingData, pairing with the true
		// passed in ShowAddFriendUI before the fetch.
		WindowHelper.LoadingData(this, false, null);
		UIButton bt = null;
		if (tabindex == 0)
		{
			bt = m_tab1;
			RefreshNominationFriends();
		}
		else if (tabindex == 1)
		{
			bt = m_tab2;
			RefreshAddFriend();
		}

		// The tab selected before is scaled back down, and its button is re-enabled only when that
		// tween finishes. EventDelegate.Set replaces any earlier onFinished handler.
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
		// An index other than 0 or 1 leaves no tab selected and skips the animation.
		if (bt == null)
		{
			return;
		}
		var tabScale = bt.GetComponent<TweenScale>();
		bt.enabled = false;

		// The slider restarts from where its last move ended and travels to the new tab's x and z,
		// keeping its own y. The tab scales up only after the slider arrives.
		m_slidePos.ResetToBeginning();
		m_slidePos.from = m_slidePos.to;
		m_slidePos.to = new Vector3(bt.transform.localPosition.x, m_slidePos.to.y, bt.transform.localPosition.z);
		m_slidePos.PlayForward();
		EventDelegate.Set(m_slidePos.onFinished, delegate ()
		{
			tabScale.PlayForward();
		});
	}

	public void ShowFriendUI(int tabindex = 0)
	{
		SelectTab(0);
		LoginState.Instance.PopUpWindow(this);
	}

	private void RefreshAddFriend()
	{
		m_userTrans.gameObject.SetActive(false);
		m_addFrientTrnas.gameObject.SetActive(true);
		// Tab 1 shows the current user's number id and an emptied input box.
		m_userId.text = CloudLoginManager.Instance.CurrentUser.NumberId.ToString();
		m_numberIdTxt.value = string.Empty;
	}

	public override void OnShow()
	{
		base.OnShow();
	}

	public void ShowAddFriendUI()
	{
		BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
		if (m_numberIdTxt != null)
		{
			m_numberIdTxt.value = string.Empty;
		}
		if (m_addBtn != null)
		{
			m_addBtn.isEnabled = true;
		}
		m_userTrans.gameObject.SetActive(false);
		if (m_addFrientTrnas != null)
		{
			m_addFrientTrnas.gameObject.SetActive(false);
		}
		WindowHelper.LoadingData(this, true, null);
		CloudStore.Instance.GetNominationFriends(delegate (List<CloudFriendNomination> list)
		{
			m_friendNominations = list;
			SelectTab(0);
		}, delegate ()
		{
			// If fetching suggestions fails, the window falls back to the add-by-number tab.
			SelectTab(1);
		});
	}

	private List<CloudFriendNomination> m_friendNominations = new List<CloudFriendNomination>();

	private void RefreshNominationFriends()
	{
		m_userTrans.gameObject.SetActive(true);
		if (m_addFrientTrnas != null)
		{
			m_addFrientTrnas.gameObject.SetActive(false);
		}
		// Only the first ten rows are used; rows past the number of suggestions are hidden.
		for (int i = 0; i < 10; i++)
		{
			Transform trans = m_list[i];
			if (i < m_friendNominations.Count)
			{
				trans.gameObject.SetActive(true);
				var item = m_friendNominations[i];
				// Rows are placed 110 units apart below row 0, so row 3 goes to row 0's y minus
				// 330.
				trans.LocalPositionY(m_list[0].transform.localPosition.y - i * 110);
				SocialHeadTexture head = UIToolkits.FindComponent<SocialHeadTexture>(trans, "SocialHead");
				UIToolkits.FindComponent<UILabel>(trans, "StageNum").text = item.AvailabeStage.ToString();
				UIToolkits.FindComponent<UILabel>(trans, "StarNum").text = item.TotalStar.ToString();
				UIToolkits.FindComponent<UILabel>(trans, "UserName").text = item.DisplayName;
				UIToolkits.FindComponent<UILabel>(trans, "Rank").text = (i + 1) + ".";

				if (item.HasSendRequest)
				{
					UIToolkits.FindComponent<UISprite>(trans, "State").gameObject.SetActive(true);
					UIToolkits.FindComponent<UIButton>(trans, "HeartBtn").gameObject.SetActive(false);
				}
				else
				{
					UIToolkits.FindComponent<UISprite>(trans, "State").gameObject.SetActive(false);
					UIToolkits.FindComponent<UIButton>(trans, "HeartBtn").gameObject.SetActive(true);
				}
				head.TryDisplayHead(item.HeadUrl);
			}
			else
			{
				trans.gameObject.SetActive(false);
			}
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		// While the list is shown, the box collider's centre follows the panel's clip offset y, so
		// the touch area moves with the scrolled content.
		if (m_userPanel.gameObject.activeSelf)
		{
			m_userCollider.center = new Vector3(0, m_userPanel.clipOffset.y);
		}
	}

	public void OnAddFriend(int index)
	{
		if (LocalUser.Current.NeedChangeName())
		{
			UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI(Localization.Get("UIAddFriendChangeName"), delegate () { });
			return;
		}

		var item = m_friendNominations[index];
		// The flag is set and the rows are redrawn at once, so the row swaps its heart button for
		// the State sprite without waiting on the upload.
		item.HasSendRequest = true;
		CloudStore.Instance.UploadGameMessage(item.UserId, KiiMsgType.SendFriendRequest, null, null);
		RefreshNominationFriends();
	}
}
