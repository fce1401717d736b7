/*
 * Builds and refreshes a horizontal strip of map-area panels, one per entry in
 * CapsConfig.MapAreaEndStageArray. Each panel shows its blocker buttons with star totals, an
 * optional riddle button, a lit or greyed background, and avatar heads for the local user and
 * cloud friends, placed along a road by finished stage. OnCreate clones the single MapItem
 * template into the panels once and keeps them in m_maps, whose order then stands for the map
 * index. OnShow runs RefreshMaps every time to re-read progress, so click handlers are added only
 * when a button has none yet.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class UIBlockerSelector : UIWindow
{
	/// <summary>
	/// Template panel: it becomes map 1 itself, and every later panel is a copy of it.
	/// </summary>
	private Transform m_mapItem;
	private Transform m_headItem;
	/// <summary>
	/// Scroll panel that RefreshMaps moves and clips so the current map is in view.
	/// </summary>
	private UIPanel m_scrollView;
	private int m_mapWidth;
	/// <summary>
	/// X of the head template at creation, the origin each head's road position is offset from.
	/// </summary>
	private float m_headStartX;

	private List<Transform> m_maps = new List<Transform>();

	public override UIWindowManager.Anchor GetDefaultAnchor() { return UIWindowManager.Anchor.Bottom; }
	public override UIWindow.WindowCamera GetDefaultCamera() { return UIWindow.WindowCamera.UICamera; }

	public override void OnCreate()
	{
		base.OnCreate();

		m_mapItem = GetChildComponent<Transform>("MapItem");
		m_headItem = GetChildComponent<Transform>("SocialHead");
		m_scrollView = GetChildComponent<UIPanel>("BlockerList");
		m_headStartX = m_headItem.localPosition.x;

		for (var mapIndex = 0; mapIndex < CapsConfig.MapAreaEndStageArray.Length; mapIndex++)
		{
			Transform mapObj = null;
			if (mapIndex > 0)
				mapObj = UIToolkits.Instantiate(m_mapItem.gameObject).transform;
			else
				mapObj = m_mapItem;
            mapObj.name = "Map" + (mapIndex + 1);
			UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<Transform>(mapObj, "Map").gameObject, OnGoToMap);
			// Panel i sits i widths right of the template, so map 3 (index 2) is at template x
			// plus two BlockerSelectorWidth.
			mapObj.LocalPositionX(m_mapItem.localPosition.x + GameEnviroment.Instance.BlockerSelectorWidth * mapIndex);
			m_maps.Add(mapObj);
		}

		AddChildComponentMouseClick("BackGroundClick", () => { LoginState.Instance.ClosePopUpWindow(); } );
	}

	void OnGoToMap()
	{
		// The clicked "Map" child's parent is the panel, so its position in m_maps gives the map
		// index. The popup closes on any click, but the map changes only when the index differs
		// from the current one and is no higher than the last unlocked area.
		var mapIndex = m_maps.IndexOf(UIButton.current.transform.parent);
		LoginState.Instance.ClosePopUpWindow ();
		var maxMap = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
		if (MapController.Instance.CurrentMapIndex != mapIndex && mapIndex <= maxMap)
		{
			// The area switch runs inside the loading callback, and the loading screen is hidden
			// half a second after it.
			UILoading.ShowLoading(() => {
				MapController.Instance.ChangeMapArea(mapIndex);
				Timer.AddDelayFunc(0.5f, () => UILoading.HideLoading());
			});
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		RefreshMaps();
	}

	/// <summary>
	/// Called on every show, so each step sets both the on and off state of what it touches rather
	/// than assuming a fresh panel.
	/// </summary>
	void RefreshMaps()
	{
		// Highest map area the player has reached; panels with a greater index are shown locked.
		var maxMapIndex = MapController.Instance.GetMapAreaIndex(LocalUser.Current.StageAvailableCount);
		var currentMapIndex = MapController.Instance.CurrentMapIndex;
		// Resets the scroll view before the code below repositions it for the current map.
		GetChildComponent<UIScrollView>("BlockerList").ResetPosition();
		var cloudusers = new List<CloudFriendData>();
		string cloudId = DB.GetString("CloudUserId");
		if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
		{
			// ToList gives a new list, so adding the local user below leaves the friend list
			// itself unchanged.
			cloudusers = CloudLoginManager.Instance.CurrentUser.Friends.Select(p => p).ToList();
		}
		// The local user is added as one more entry so their own head is placed on the road like a
		// friend's.
		cloudusers.Add(new CloudFriendData()
			{ 
				FriendUserId = cloudId,
				FinishedStage = LocalUser.Current.StageAvailableCount,
				DisplayName = LocalUser.Current.GetDisplayName(),
				Scores = LocalUser.Current.StageScores,
				HeadUrl = LocalUser.Current.LocalHead
			});
		for (var i = 0; i < m_maps.Count; i ++)
		{
			int stageCountPerMap = 0;
			int mapStarCount = 0;
			if (i == 0)
			{
				stageCountPerMap = CapsConfig.MapAreaEndStageArray[0];
				mapStarCount = LocalUser.Current.StageStars.Take(stageCountPerMap).Sum();
				// Show start animation on map 1 only
				UIToolkits.FindComponent<Transform>(m_maps[i], "StartAnimation").gameObject.SetActive(GameEnviroment.Instance.useComic);
			}
			else
			{
				// Hide start animation on other map
				UIToolkits.FindComponent<Transform>(m_maps[i], "StartAnimation").gameObject.SetActive(false);
				// Stages in this map: with area ends 30 and 70, map 2 holds 70 - 30 = 40 stages.
				stageCountPerMap = CapsConfig.MapAreaEndStageArray[i] - CapsConfig.MapAreaEndStageArray[i - 1];
				mapStarCount = LocalUser.Current.StageStars.Skip(CapsConfig.MapAreaEndStageArray[i - 1]).Take(stageCountPerMap).Sum();
			}
			for (var blockIndex = 0; blockIndex < CapsConfig.MapBlockers[i].Count; blockIndex++)
			{
				var blocker = CapsConfig.MapBlockers[i][blockIndex];
				var blockerObj = UIToolkits.FindComponent<Transform>(m_maps[i].transform, "BlockerItem" + (blockIndex + 1));
				var selectBtn = UIToolkits.FindComponent<UIButton>(blockerObj, "SelectBtn");
				// --- Set Blocker Icon
				int blockerSpriteIndex = CapsConfig.Blockers.IndexOf(blocker);
				var label = UIToolkits.FindComponent<UILabel>(selectBtn.transform, "Level");
				selectBtn.normalSprite = "Block" + (blockerSpriteIndex + 1);

				if (i <= maxMapIndex)
				{
                    selectBtn.isEnabled = true;
                    label.gameObject.SetActive(true);
					// Handlers persist across shows, so one is added only when the button has
					// none.
					if (selectBtn.onClick.Count == 0)
					{
						UIToolkits.AddChildComponentMouseClick(selectBtn.gameObject, () => {
							MapController.Instance.MoveToStage(blocker.Stage);
							LoginState.Instance.ClosePopUpWindow();
						});
					}

					int gotStarCount = 0;
					// Sums a 20-stage window per blocker from the map's first stage. With ends 30
					// and 70, map 2 starts at 70 - 40 = 30, so blocker 2 (blockIndex 1) sums
					// StageStars 50 to 69.
					gotStarCount = LocalUser.Current.StageStars.Skip(CapsConfig.MapAreaEndStageArray[i] - stageCountPerMap + (20 * blockIndex)).Take(20).Sum();

					label.text = string.Format(Localization.Get("BlockerGetStar"), gotStarCount, 60);
				}
				else
				{
					// Locked maps get a disabled button with its star label cleared and hidden.
					selectBtn.isEnabled = false;
					label.text = string.Empty;
					label.gameObject.SetActive(false);
				}
			}

			//custom riddle
			var riddle = m_maps[i].Find("Riddle");
			var btnRiddle = m_maps [i].Find ("Riddle/SelectBtn").GetComponent<UIButton> ();
			if (GameEnviroment.Instance.EnableRiddleStage)
			{
				// ToList runs the filter at once, so it sees this iteration's i.
				var mapRiddlelist = RiddleManager.m_datas.Where (p => p.mapIndex == i).ToList ();
				if(mapRiddlelist.Count > 0)
				{
					if (i <= maxMapIndex)
					{
						var mapindex = i;
						btnRiddle.isEnabled = true;
						btnRiddle.gameObject.SetActive(true);
                        if (btnRiddle.onClick.Count == 0)
						{
							UIToolkits.AddChildComponentMouseClick(btnRiddle.gameObject, () => {

                                // The popup closes only when the riddle manager accepts the click.
                                if (RiddleManager.Singleton.OnRiddleStageClick(mapRiddlelist[0].level))
                                {
                                    LoginState.Instance.ClosePopUpWindow();
                                }
							});
						}

						// Star total and click target are recomputed on each show.
						RefreshRiddle (btnRiddle.transform.parent, mapindex);
					}
					else
					{
						btnRiddle.isEnabled = false;
					}

				}
				else
				{
					riddle.gameObject.SetActive (false);
				}
			}
			else
			{
				riddle.gameObject.SetActive(false);
			}

			var mapObj = UIToolkits.FindComponent<UISprite>(m_maps[i], "Map");
			mapObj.spriteName = "bg" + (i + 1);
			if (i > maxMapIndex)
			{
				// Grey out
				mapObj.color = new Color(96f / 255f, 96f / 255f, 96f / 255f, 1f);
			}
			else
			{
				mapObj.color = new Color(1f, 1f, 1f, 1f);
				if (currentMapIndex == i)
				{
					// The last map is scrolled to the same offset as the one before it. Position
					// and clipOffset move by opposite amounts so the clip follows the content.
					if (i == m_maps.Count - 1)
					{
						m_scrollView.transform.LocalPositionX(-GameEnviroment.Instance.BlockerSelectorWidth * (i - 1));
						m_scrollView.clipOffset = new Vector2(GameEnviroment.Instance.BlockerSelectorWidth * (i - 1), 0);

					}
					else
					{
						m_scrollView.transform.LocalPositionX(-GameEnviroment.Instance.BlockerSelectorWidth * i);
						m_scrollView.clipOffset = new Vector2(GameEnviroment.Instance.BlockerSelectorWidth * i, 0);
					}
				}
			}

			var roadObj = UIToolkits.FindComponent<Transform>(m_maps[i], "Road");
			var headObj = UIToolkits.FindComponent<Transform>(m_maps[i], "SocialHead");
			// The template head stays hidden; only road children and clones of it are shown.
			headObj.gameObject.SetActive(false);
			// Users whose finished stage falls in this map, in ascending stage order.
			var users = cloudusers.Where(p => MapController.Instance.GetMapAreaIndex(p.FinishedStage) == i)
                                .OrderBy(p => p.FinishedStage).ToList();
			// Loops over the larger of existing road heads and users; existing children are reused
			// first and the template is cloned beyond them.
			var count = roadObj.childCount <= users.Count ? users.Count : roadObj.childCount;
			for (var friendIndex = 0; friendIndex < count; friendIndex ++)
			{
				SocialHeadTexture head = null;
				if (friendIndex >= roadObj.childCount)
				{
					head = UIToolkits.Instantiate(headObj.gameObject).GetComponent<SocialHeadTexture>();
				}
				else
					head = roadObj.GetChild(friendIndex).GetComponent<SocialHeadTexture>();
				head.gameObject.SetActive(false);
				if (friendIndex < users.Count)
				{
					head.gameObject.SetActive(true);
					var mapStageIndex = MapController.Instance.GetIndexFromStageNum(users[friendIndex].FinishedStage);
					// x = start + (width / stages in map) × stage index within the map − 60, so a
					// user halfway through the map's stages sits about half a panel width along.
					head.transform.LocalPositionX(m_headStartX + GameEnviroment.Instance.BlockerSelectorWidth / stageCountPerMap * mapStageIndex - 60f);
					head.TryDisplayHead(users[friendIndex].HeadUrl);

					var components = new List<UIWidget>();
                    UIToolkits.FindComponents(head.transform, components);
					foreach(var widget in components)
					{
						// Depth rises by 10 per head, so heads later in the sorted list draw above
						// earlier ones.
						widget.depth += 10 * friendIndex;
					}
				}
				else if (roadObj.childCount > 1)
				{
					GameObject.Destroy(head.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Hidden when no RiddleManager exists. Otherwise it gathers riddles whose open stage lies in
	/// this map's range; with ends 30 and 70, index 1 covers stages 31 to 70. totallist holds all
	/// of them, and levellist only those opened by FinishedStageCount.
	/// </summary>
	public void RefreshRiddle(Transform riddle,int index)
	{
		if (RiddleManager.Singleton == null)
		{
			riddle.gameObject.SetActive (false);
            return;
		}
		var starlbl = riddle.FindChild<UILabel> ("Star");
		var btn = riddle.FindChild<UIButton> ("SelectBtn");

		int mapindexstart;
		if (index == 0)
		{
			mapindexstart = 1;
		}
		else
		{
			mapindexstart = CapsConfig.MapAreaEndStageArray [index - 1] + 1;
		}
		int mapindexend = CapsConfig.MapAreaEndStageArray [index];

		List<int> levellist = new List<int>();
		List<int> totallist = new List<int> ();

		for (int i = 0; i < RiddleManager.Singleton.GetRiddleTotoalCount (); i++) 
		{
			var riddleOpenStage = RiddleManager.Singleton.GetOpenStage (i + 1);
			if (riddleOpenStage >= mapindexstart && riddleOpenStage <= mapindexend) 
			{
				totallist.Add(i+1);
				if (riddleOpenStage <= LocalUser.Current.FinishedStageCount) {
					levellist.Add (i + 1);
				}
			}
		}
		// Button works only if at least one riddle in this map is open.
		btn.isEnabled = levellist.Count > 0;
		int riddlestage = -1;
		int levelStar;
		int step;
		int boss;

		// Target choice: the first reached riddle with any sub-score under 3, else the first
		// reached riddle, else the first opened one. A value of -1 means none was found, and the
		// click is left unchanged.
		for (int i = 0; i < levellist.Count; i++) 
		{
			var state = RiddleManager.Singleton.GetLevelState (levellist [i]);
			RiddleManager.Singleton.GetSubLevelStar (levellist [i], out levelStar, out step, out boss);
			if (state != RiddleManager.LevelState.NOT_ARRIVED) 
			{
				if (levelStar < 3 || step < 3 || boss < 3) 
				{
					riddlestage = levellist [i];
					break;
				}
			}
		}

		if (riddlestage == -1) 
		{
			for (int i = 0; i < levellist.Count; i++) 
			{
				var state = RiddleManager.Singleton.GetLevelState (levellist [i]);
				if (state != RiddleManager.LevelState.NOT_ARRIVED) {
					riddlestage = levellist [i];
					break;
				}
			}
		}

		if (riddlestage == -1 && levellist.Count > 0) 
		{
			riddlestage = levellist [0];
		}

		if (riddlestage != -1) 
		{
			// EventDelegate.Set replaces existing handlers, so repeated refreshes don't stack
			// them.
			EventDelegate.Set (btn.onClick, () => {
				MapController.Instance.MoveToStage (RiddleManager.Singleton.GetOpenStage (riddlestage));
				BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow ();
				CameraEffectManager.Singleton.EndBlurRapid();
			});
		}

		int gotStarCount = 0;
		for (int i = 0; i < totallist.Count; i++) {
			RiddleManager.Singleton.GetSubLevelStar (totallist [i], out levelStar, out step, out boss);
			gotStarCount += levelStar + step + boss;
		}
		// Each riddle scores three parts; for example, 2 riddles with a SUB_LEVEL_COUNT of 3 give
		// a maximum of 18 stars.
		var totalStarCount = totallist.Count * RiddleManager.SUB_LEVEL_COUNT * 3;
		if(gotStarCount >= totalStarCount)
			starlbl.text = string.Format (Localization.Get ("HudTotalStarFull"), gotStarCount, totalStarCount);
		else
			starlbl.text = string.Format (Localization.Get ("HudTotalStar"), gotStarCount, totalStarCount);
	}
}
