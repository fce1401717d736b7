/*
 * Shows friends from SocialDatas.Instance.FriendsOutsideGameList as toggleable head icons and lets
 * the player pick some before closing. OnCreate finds the template head "Head1" and wires up the
 * select-all toggle and both buttons. ShowFriends, called by OnShow with a limit of 40, clears the
 * heads from the last showing and picks up to that many friends at random. It clones the template
 * for each friend and places the clones on a grid. Both buttons close the popup and then run the
 * callback stored by ShowFriends.
 */
using UnityEngine;
using ZyGames.Framework.Game.Service;
using System.Collections.Generic;
using LitJson;
using System;

public class UIInviteFriendsPop : UIWindow
{
	/// <summary>
	/// Filled in the same order as m_socialHeads, so index i of both refers to one friend.
	/// </summary>
	List<string> m_showedFriendsIDList = new List<string> ();
	/// <summary>
	/// Slot 0 holds the template itself when any friend is shown; the other slots hold clones.
	/// </summary>
	UnityEngine.Transform[] m_socialHeads;
	/// <summary>
	/// One flag per entry of FriendsOutsideGameList, set for the friends chosen to be shown.
	/// </summary>
	bool[] m_randomSelected;
	Transform m_friendTrans;
	/// <summary>
	/// Set on each ShowFriends call; OnShow passes no callback, so it is null then.
	/// </summary>
	Action m_callBack;

	UILabel m_IntroText;
	UIToggle m_selectAllToggle;

	public UIInviteFriendsPop ()
	{
	}

	public override void OnCreate ()
	{
		base.OnCreate ();

		m_friendTrans = GetChildComponent<UnityEngine.Transform> ("Head1");
		m_IntroText = GetChildComponent<UILabel> ("IntroText");
		m_selectAllToggle = GetChildComponent<UIToggle> ("SelectAll");
		EventDelegate.Add (m_selectAllToggle.onChange, SelectAll);

		AddChildComponentMouseClick ("SendBtn", () => {
			List<string> selectedFriendsID = new List<string>();
			// Each head's toggle index matches m_showedFriendsIDList, which maps a ticked head
			// back to its friend ID.
			for(int i=0;i<m_socialHeads.Length;++i)
			{
				UIToggle toggle = m_socialHeads[i].GetComponent<UIToggle>();
				if(toggle.value)
				{
					selectedFriendsID.Add(m_showedFriendsIDList[i]);
				}

			}

			BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
			if(m_callBack != null)
			{
				m_callBack();
			}
		});

		AddChildComponentMouseClick ("CloseBtn", () => {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
			if(m_callBack != null)
			{
				m_callBack();
			}
		});

	}

	public void SelectAll()
	{
		foreach(Transform trans in m_socialHeads)
		{
			UIToggle toggle = trans.GetComponent<UIToggle>();
			// Copies the master toggle's state onto every head, so unticking it clears all heads.
			toggle.value = m_selectAllToggle.value;
		}
	}

	public override void OnShow ()
	{
		base.OnShow ();


		ShowFriends (40);
    }

	public void ShowFriends(int limitCount = 40,Action callback = null)
	{

		if (GameEnviroment.Instance.EnableGA) {
			GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Show Invite Friends Pop Window");
		}

        UIScrollView scrollView = UIToolkits.FindComponent<UIScrollView>(mUIObject.transform, "DragPanel");
        scrollView.ResetPosition(); 
		
		if(GlobalVars.LastInvitedFriendsDay != DateTime.Now.DayOfYear)
		{
			GlobalVars.LastInvitedFriendsDay = DateTime.Now.DayOfYear;
			DB.SetInt ("LastInvitedFriendsDay",GlobalVars.LastInvitedFriendsDay);
		}

		m_callBack = callback;

		m_showedFriendsIDList.Clear ();
		if (m_socialHeads != null) 
		{
			foreach (var head in m_socialHeads) 
			{
				// The template is kept because the next showing reuses it as slot 0 and clones it.
				if(head != m_friendTrans)
					GameObject.Destroy(head.gameObject);
			}
			m_socialHeads = null;
		}

		// Clamps the limit to the list size, so with 12 friends and limit 40 only 12 heads are
		// made.
		if (limitCount > SocialDatas.Instance.FriendsOutsideGameList.Count) 
		{
			limitCount = SocialDatas.Instance.FriendsOutsideGameList.Count;
		}

		m_socialHeads = new UnityEngine.Transform[limitCount];
		if (limitCount > 0)
		{
			m_socialHeads [0] = m_friendTrans;
		}
		m_randomSelected = new bool[SocialDatas.Instance.FriendsOutsideGameList.Count];

		if (limitCount != SocialDatas.Instance.FriendsOutsideGameList.Count) 
		{
			// With 50 friends and limit 40, there are 40 draws. Each draw probes forward from a
			// random index, wrapping mod 50, to the first unset flag, so exactly 40 distinct
			// friends are marked.
			MyRandom random = new MyRandom (DateTime.Now.Millisecond);
			for (int i = 0; i < limitCount; ++i) {
				int index = random.Next (0, SocialDatas.Instance.FriendsOutsideGameList.Count);
				for (int j = 0; j < SocialDatas.Instance.FriendsOutsideGameList.Count; ++j) {
					if (!m_randomSelected [(index + j) % (SocialDatas.Instance.FriendsOutsideGameList.Count)]) {
						m_randomSelected [(index + j) % (SocialDatas.Instance.FriendsOutsideGameList.Count)] = true;
						break;
					}
				}
			}
		} 
		else 
		{
			for (int i = 0; i < SocialDatas.Instance.FriendsOutsideGameList.Count; ++i) 
			{
				m_randomSelected [i] = true;
			}
		}

		int listIndex = 0;

		int headIndex = 0;
		// Walks the list in its own order, so heads follow the list order rather than the draw
		// order.
		foreach (var friend in SocialDatas.Instance.FriendsOutsideGameList) 
		{

			if (!m_randomSelected [listIndex]) 
			{
				++listIndex;
				continue;
			}

			Transform headTransform;
			if(headIndex == 0)
			{
				headTransform = m_socialHeads [0];
			}
			else 
			{
				GameObject go = GameObject.Instantiate(m_friendTrans.gameObject);
				m_socialHeads [headIndex] = go.transform;
				headTransform = m_socialHeads [headIndex];
				headTransform.parent = m_friendTrans.parent;
				headTransform.localScale = Vector3.one;
			}

			// Four columns 120 apart, rows 135 apart; for example, headIndex = 5 lands at (-71, 80).
			headTransform.localPosition = new Vector3(-191+(headIndex%4)*120,215-(headIndex/4)*135,0f);

			Transform friendTranform = headTransform;
			SocialUser friendSocialUser = friend;
			// Head images load one after another: head 0 at 0.2 s, head 3 at 0.65 s. The per-pass
			// copies keep each delayed call on its own head and friend.
			Timer.AddDelayFunc(0.2f+(headIndex*0.15f),()=>
			{
				SocialHeadTexture texture = UIToolkits.FindComponent<SocialHeadTexture>(friendTranform,"SocialHead");
				texture.TryDisplayHead(friendSocialUser.ImgUrl);
			});
			
			var nameLabel = UIToolkits.FindComponent<UILabel> (headTransform, "NameLabel");
			nameLabel.text = friend.Name;

			m_showedFriendsIDList.Add(friend.Id);

			++headIndex;
			++listIndex;
		}

		// Set once the heads exist, so that SelectAll ticks the heads just shown.
		m_selectAllToggle.value = true;

	}
}
