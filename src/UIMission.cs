/*
 * Shows the current mission from MissionManager and handles its OK button, which grants the
 * reward, opens a retry window or jumps to the mission's target, depending on progress and mission
 * kind. OnShow and FlyEffectEnd call Refresh, which fills the labels, icon, progress bar and up to
 * two reward slots. When the reward is claimed, GetMissionRewards adds up the gold and pet-point
 * totals and delays the actual grants. The fly animations then run with both buttons disabled.
 * FlyEffectEnd starts the next mission, re-enables the buttons and refreshes the window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GameAnalyticsSDK.Wrapper;

public class UIMission : UIWindow {
	UILabel m_missionTitle;
	UILabel m_missionContent;
	UILabel m_missionDiscribe;
	UniIcon m_missionIcon;
	GameRewards m_missionRewards;
	Transform m_reward0;
	Transform m_reward1;
	
	/// <summary>
	/// Reward slot transforms Reward0 and Reward1, filled in OnCreate; reward entries beyond the
	/// second have no slot and are not shown.
	/// </summary>
	List<Transform> m_rewards = new List<Transform>();
	
	/// <summary>
	/// Running totals built by GetMissionRewards and reset to 0 just before each claim; the fly
	/// effects display them.
	/// </summary>
	int m_goldWhenGetReward;
	int m_CPWhenGetReward;
	
	UIButton m_okBtn;
	UIButton m_cancelBtn;
	
	Transform m_rewardTrans;
	Transform m_missionFinishTrans;
	Transform m_missionBoard;
	UILabel m_finishContent;

    UISprite m_background;

	public UIMission()
        : base()
    {
    }

	public override void OnCreate()
	{
		base.OnCreate();
		
		m_missionTitle = GetChildComponent<UILabel>("MissionTitle");
		m_missionContent = GetChildComponent<UILabel>("MissionContent");
		m_missionDiscribe = GetChildComponent<UILabel>("MissionDiscribe");
		m_missionIcon = GetChildComponent<UniIcon>("MissionIcon");
		
		m_okBtn = GetChildComponent<UIButton>("OKBtn");
		m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
		
		m_rewardTrans = GetChildComponent<Transform>("RewardBoard");
		m_missionFinishTrans = GetChildComponent<Transform>("MissionFinishPic");
		m_missionBoard = GetChildComponent<Transform>("MissionBoard");
		m_finishContent = GetChildComponent<UILabel>("FinishContent");
        m_background = GetChildComponent<UISprite>("Background");
		
		// Fixed at two slots, so any loop over m_rewards also checks the reward count.
		for(int i=0; i<2; ++i)
		{
			m_rewards.Add( GetChildComponent<Transform>("Reward"+i.ToString()) );
		}
		
		this.AddChildComponentMouseClick("CancelBtn", ()=>{
			LoginState.Instance.ClosePopUpWindow();
		});
		this.AddChildComponentMouseClick("OKBtn", ()=>{
			// With no mission available, OK only closes the popup, matching the finished-state
			// label that Refresh sets.
			if(MissionManager.Instance.MissionAvailable() == false)
			{
				LoginState.Instance.ClosePopUpWindow();
			}
			else
			{
				if( MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress() )
				{
                    MyAdvertisementManager.OnShowNativeAds(10);
                    Debug.Log("rowan--UIMission--领取每日任务奖励");
					m_goldWhenGetReward = 0;
					m_CPWhenGetReward = 0;
					m_missionRewards = MissionManager.Instance.GetCurMissionReward();
					GetMissionRewards(m_missionRewards);
					
					if(GameEnviroment.Instance.EnableGA)
					{
						// D3 pads the ID to three digits, e.g. ID 7 gives "Mission:007".
						string strMissionDesign = "Mission:"+string.Format("{0:D3}", MissionManager.Instance.GetCurMissionID() );
						GA_Wrapper.AddDesignEvent(strMissionDesign);
					}
					
					// Buttons stay disabled and the background collider stays enlarged until
					// FlyEffectEnd restores them.
					ShowFlash();
					m_okBtn.isEnabled = false;
					m_cancelBtn.isEnabled = false;
					m_background.GetComponent<BoxCollider>().size = new Vector3(2048, 2048, 0);
					
					bool isFlyItemAlreadyPlayed = false;
					// Only the first Item reward gets FlyEffectEnd as its callback, so
					// FlyEffectEnd runs once per claim; later item flies pass null.
					for(int i=0; i < m_rewards.Count && i < m_missionRewards.Items.Count; ++i)
					{
						if(m_missionRewards.Items[i].Type == GameRewardType.Item)
						{
							HudManager.Instance.PlayFlyItem(m_missionRewards.Items[i].ItemId, m_rewards[i], m_missionRewards.Items[i].Value, 
							                                isFlyItemAlreadyPlayed ? null : (System.Action)FlyEffectEnd );
							isFlyItemAlreadyPlayed = true;
						}
						else if (m_missionRewards.Items[i].Type == GameRewardType.PetPoint)
						{
							// Passes the accumulated pet-point total from GetMissionRewards rather
							// than this entry's own value.
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_rewards[i],m_CPWhenGetReward);

						}
						else if (m_missionRewards.Items[i].Type == GameRewardType.Gold)
						{
							HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_rewards[i],m_goldWhenGetReward);
						}
						
					}
					
					// With no Item reward there is no fly callback, so a 2-second timer calls
					// FlyEffectEnd instead.
					if(isFlyItemAlreadyPlayed == false)
					{
						Timer.AddDelayFunc(2, FlyEffectEnd);
					}
					
				}
				else
				{
					// Riddle missions end the blur and open the retry window, returning without
					// closing this popup.
					if(MissionManager.Instance.CurrentIsRiddleMission())
					{
						CameraEffectManager. Singleton. EndBlurRapid();
						LoginState.Instance.PopUpWindow( UIWindowManager.Singleton.GetUIWindow<UIRiddleRetry>() );
						return;
					}
					else
					{
						int stageNumber = 0;
						// stageNumber is only meaningful for the Stage jump target.
						MissionManager.MissionJumpTo jumpto = MissionManager.Instance.GetCurMissionJumpTo(out stageNumber);
						if(jumpto != MissionManager.MissionJumpTo.Unknown)
						{
							// The jump runs 0.3 seconds later, after the close below has already
							// run; Unknown means no jump at all.
							Timer.AddDelayFunc(0.3f, ()=>{
								if( jumpto == MissionManager.MissionJumpTo.Challenge )
								{
									HudManager.Instance.OnChallengeBtnClick();
								}
								else if( jumpto == MissionManager.MissionJumpTo.UserInfo )
								{
									HudManager.Instance.OnClickMyInfo();
								}
								else if( jumpto == MissionManager.MissionJumpTo.Stage )
								{
									// Clicks the stage only once the map has finished moving to
									// it.
									MapController.Instance.MoveToStage(stageNumber,()=>{
										MapController.Instance.ClickStage(stageNumber);
									});
								}
							    else if (jumpto == MissionManager.MissionJumpTo.Social)
                                {
                                    UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
							    }
							});
						}
					}
					
					
					LoginState.Instance.ClosePopUpWindow();
				}
			}
			
		});
		
		
	}
	
	/// <summary>
	/// Order matters: StartNewMission runs before Refresh, so the window shows the next mission.
	/// The MissionGetReward1 tweens are added before the content changes and the MissionGetReward2
	/// tweens after it.
	/// </summary>
	void FlyEffectEnd()
	{
		m_okBtn.isEnabled = true;
		m_cancelBtn.isEnabled = true;
		// Shrinks the collider back from 2048x2048 to the background sprite's own width and
		// height.
		m_background.GetComponent<BoxCollider>().size = new Vector3(m_background.width, m_background.height, 0);
		MissionManager.Instance.StartNewMission();
		m_okBtn.SetState(UIButtonColor.State.Normal, false);
		m_cancelBtn.SetState(UIButtonColor.State.Normal, false);
		
		// 领取奖励直接更新数据:
		CloudLoginManager.Instance.UploadUserData();
			
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward1", m_rewardTrans);
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward1", m_missionBoard);
		
		Refresh();
		
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward2", m_rewardTrans);
		FlyEffectManager.Singleton.AddTweenerAnim("MissionGetReward2", m_missionBoard);
		
	}
	
	void ShowFlash()
	{
	}
	
	/// <summary>
	/// Totals are added at once so the fly effects can show them, while the grants run on timers:
	/// coins and pet points after 0.5 seconds, items after 1 second.
	/// </summary>
	void GetMissionRewards(GameRewards reward)
	{
		
		foreach(GameRewards.RewardValue r in reward.Items)
		{
			// Local copy so each delayed lambda captures its own reward entry.
			GameRewards.RewardValue _r = r;
			if(r.Type == GameRewardType.Gold)
			{
				m_goldWhenGetReward += _r.Value;
				Timer.AddDelayFunc(0.5f,()=>{
					PaymentManager.CoinsEvent = "Mission";
					PaymentManager.GetInstance().AddCoins(_r.Value);
					
					if(GameEnviroment.Instance.EnableGA)
					{
						GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,"Coins",_r.Value,"Mission", "Mission"+MissionManager.Instance.GetCurMissionID());
					}

					TDGAVirtualCurrency.OnReward(_r.Value , "Mission") ;
				});
			}
			else if (r.Type == GameRewardType.PetPoint)
			{
				m_CPWhenGetReward += _r.Value;
				Timer.AddDelayFunc(0.5f,()=>{
					PetManager.Singleton.AddPetPoint(_r.Value);

				});

				// Unlike the gold event, the pet-point analytics event is sent at once, not inside
				// the timer.
				if(GameEnviroment.Instance.EnableGA)
				{
					GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source,"PetPoint",_r.Value,"Mission", "Mission"+MissionManager.Instance.GetCurMissionID());
				}
			}
			else if(r.Type == GameRewardType.Item )
			{
				Timer.AddDelayFunc(1.0f,()=>{
					if(GameEnviroment.Instance.EnableGA)
					{
						// Underscores are removed from the item id for the resource name.
						GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, _r.ItemId.ToString().Replace("_",string.Empty),_r.Value,"Mission", "Mission"+MissionManager.Instance.GetCurMissionID());	
					}
					GameUserItemManager.ItemEvent = "Mission";
					GameUserItemManager.Instance.AddItem(r.ItemId, _r.Value, _r.TimeLimit);
				});

			}
		}
	}
	
	/// <summary>
	/// The finished state hides the mission and reward boards and shows the finish picture and
	/// text. Otherwise it fills the mission data and the slots and picks the OK label: claim when
	/// progress has reached the target, plain OK for riddle or no-jump missions, go-to otherwise.
	/// </summary>
	void Refresh()
	{
		UILabel okBtnLabel = GetChildComponent<UILabel>("OKBtnLabel");
		
		if(MissionManager.Instance.MissionAvailable()== false)
		{
			m_missionTitle.text = Localization.Get("TxtMissionFinishedTitle");
			m_finishContent.text = Localization.Get("TxtMissionFinishedContent");
			m_missionDiscribe.text = Localization.Get("TxtMissionFinishedDiscribe");
			m_missionFinishTrans.gameObject.SetActive(true);
			okBtnLabel.text = Localization.Get("UIMissionOKBtn");
			m_finishContent.gameObject.SetActive(true);
			
			m_missionBoard.gameObject.SetActive(false);
			m_rewardTrans.gameObject.SetActive(false);
		}
		else
		{
			m_missionTitle.text = MissionManager.Instance.GetCurMissionTitle();
			m_missionContent.text = MissionManager.Instance.GetCurMissionContent();
			m_missionDiscribe.text = MissionManager.Instance.GetCurMissionDiscribe();
			m_missionIcon.SetIcon( MissionManager.Instance.GetCurMissionIconName(),false );
			m_missionRewards = MissionManager.Instance.GetCurMissionReward();
			
			m_missionFinishTrans.gameObject.SetActive(false);
			m_finishContent.gameObject.SetActive(false);
			
			m_rewardTrans.gameObject.SetActive(true);
			m_missionBoard.gameObject.SetActive(true);
			
			
			// Loops over the larger count: with one reward and two slots, slot 0 is filled and
			// slot 1 hidden; rewards beyond the slot count are skipped.
			int maxRewardNum = Math.Max(m_missionRewards.Items.Count,m_rewards.Count);
			for(int i=0; i<maxRewardNum; ++ i)
			{
				if(i<m_rewards.Count && i<m_missionRewards.Items.Count)
				{
					m_rewards[i].gameObject.SetActive(true);
					RefreshReward(m_rewards[i],m_missionRewards.Items[i] );
				}
				else if(m_rewards.Count > i)
				{
					m_rewards[i].gameObject.SetActive(false);
				}

			}
			// One reward shifts the row to x = 123, two rewards put it at 0, and any other count
			// leaves the position unchanged.
			if(m_missionRewards.Items.Count == 1)
			{
				GetChildComponent<Transform>("RewardTrans").LocalPositionX( 123);
			}
			else if(m_missionRewards.Items.Count == 2)
			{
				GetChildComponent<Transform>("RewardTrans").LocalPositionX( 0 );
			}

			UILabel progressLabel = GetChildComponent<UILabel>("ProgressLabel");
			progressLabel.text = MissionManager.Instance.GetCurMissionProgress().ToString() +"/"+MissionManager.Instance.GetCurMissionTargetProgress();
			
			UISprite progressBar = GetChildComponent<UISprite>("ProgressBar");
			// Fraction of the target, e.g. progress 3 of 5 fills 0.6 of the bar.
			progressBar.fillAmount = (float)MissionManager.Instance.GetCurMissionProgress()/(float)MissionManager.Instance.GetCurMissionTargetProgress();

			m_okBtn.GetComponent<Animation>().enabled = true;
			if(MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
			{
				okBtnLabel.text = Localization.Get("UIMissionGetRewardBtn");
			}
			else
			{
				int stageNumber = 0;
				// Short-circuits, so GetCurMissionJumpTo is not called for riddle missions;
				// stageNumber is unused here.
				if( MissionManager.Instance.CurrentIsRiddleMission() || MissionManager.Instance.GetCurMissionJumpTo(out stageNumber) == MissionManager.MissionJumpTo.Unknown )
				{
					okBtnLabel.text = Localization.Get("UIMissionOKBtn");
					// The OK button's animation plays except in this plain-OK case.
					m_okBtn.GetComponent<Animation>().enabled = false;
				}
				else
				{
					okBtnLabel.text = Localization.Get("UIMissionGotoBtn");
				}
			}
		}
		
	}
	
	public override void OnShow ()
	{
		base.OnShow ();
		Refresh();
	}
	/// <summary>
	/// Static so it can fill any slot that has RewardIcon, TimeLimit and CountLabel children. The
	/// icon depends on the reward type, and the count label reads "x" plus the value, e.g. "x5".
	/// </summary>
	public static void RefreshReward(Transform trans,GameRewards.RewardValue rewardvalue)
	{
		UniIcon rewardIcon = trans.FindComponent<UniIcon>("RewardIcon");
		if(rewardvalue.Type == GameRewardType.Gold)
		{
			rewardIcon.SetIcon("UIBoard:Item_Coins",false);
			trans.FindComponent<UISprite>("TimeLimit").gameObject.SetActive(false);
		}
		if (rewardvalue.Type == GameRewardType.PetPoint)
		{
			rewardIcon.SetIcon("UIBoard:IconCP",false);
			trans.FindComponent<UISprite>("TimeLimit").gameObject.SetActive(false);
		}
		if(rewardvalue.Type == GameRewardType.Item)
		{
			if(rewardvalue.ItemId == PurchasedItem.Item_InfiniteHeart)
			{
				// The infinite-heart icon includes its time limit, e.g. TimeLimit 24 gives
				// "UISingle:Item_InfiniteHeart_24".
				rewardIcon.SetIcon("UISingle:"+rewardvalue.ItemId.ToString()+"_"+rewardvalue.TimeLimit,false);
			}
			else
			{
				rewardIcon.SetIcon("UISingle:"+rewardvalue.ItemId.ToString(),false);
			}
			// The time-limit badge shows only for items with a positive TimeLimit.
			if(rewardvalue.TimeLimit >0 )
			{
				trans.FindComponent<UISprite>("TimeLimit").gameObject.SetActive(true);
			}
			else
			{
				trans.FindComponent<UISprite>("TimeLimit").gameObject.SetActive(false);
			}
			
		}
		
		UILabel countLabel =trans.FindComponent<UILabel>("CountLabel");
		countLabel.text="x"+rewardvalue.Value.ToString();

	}
	
	public override void OnUpdate()
	{
		base.OnUpdate();
	}
}
