/*
 * Popup offering a timed gift bag held in the static timeBag, which must be set before the window
 * shows. It picks a festival or normal body, fills its labels from the bag, and counts down to the
 * expiry stored under "TimeBagExpireDate". When the countdown reaches zero it deletes the saved
 * bag and closes; on hide it passes the expiry to the HUD countdown.
 */
using SolroRix;
using System;
using System.Linq;
using UnityEngine;

public class UIGiftTime : UIWindow
{
    private TimeSpan m_timeBagCountDown;
    private DateTime m_timeBagExpireDate = DateTime.MinValue;
    private UILabel m_countDown;
    public static bool m_flyTime = false;
    public static GiftBag timeBag = null;
    private Transform body;

    public override void OnCreate()
    {
        base.OnCreate();

        // Shrinks uniformly on screens shorter than 1136; e.g. a height of 960 gives about 0.845.
        // Taller screens keep their scale.
        float Scale = BaseApplication.BaseSingleton.Height / 1136f;
        if (Scale < 1) mUIObject.transform.localScale = new Vector3(Scale, Scale, Scale);

        DateTime sceneTime;
        // Festival periods use Body2 and other times Body1; the other body is hidden and body
        // serves all later lookups.
        if (GlobalVars.IsFestival(out sceneTime))
        {
            GetChildComponent<Transform>("Body1").gameObject.SetActive(false);
            body = GetChildComponent<Transform>("Body2");
        }
        else
        {
            GetChildComponent<Transform>("Body2").gameObject.SetActive(false);
            body = GetChildComponent<Transform>("Body1");
        }
        body.gameObject.SetActive(true);

        m_countDown = body.FindComponent<UILabel>("TimeCountDown");
        // Buying goes through the store by the bag's id, with the cart type set for this popup.
        body.AddChildComponentMouseClick("PayBtn", delegate(){
            if (GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GiftBag:TryToBuy_" + timeBag.Name, timeBag.PayPrice);
            }
            PaymentManager.GetInstance().CartType = "UIGift";
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(timeBag.Id);
        });
        body.AddChildComponentMouseClick("CancelBtn", delegate()
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        // The stored expiry is read only while the field is unset, that is on first show or after
        // a finished countdown; the value is in ticks, so a missing key gives 0, which is MinValue
        // and means no countdown runs.
        if (m_timeBagExpireDate == DateTime.MinValue)
        {
            m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate", 0));
        }
        if (m_countDown != null)
        {
            m_countDown.gameObject.SetActive(false);
        }
        m_countDown.gameObject.SetActive(true);
        m_countDown.transform.localScale = Vector3.one;
        body.FindComponent<UISprite>("Img1").spriteName = "Coins" + timeBag.PayIndex + "_1";
        body.FindComponent<UISprite>("Img2").spriteName = "Coins" + timeBag.PayIndex + "_1";
        // PackageGold shows only the first reward's value, while TotalGold sums all rewards.
        body.FindComponent<UILabel>("PackageGold").text = "x " + timeBag.Rewards.Items[0].Value.ToString();
        body.FindComponent<UILabel>("TotalGold").text = "x" + timeBag.Rewards.Items.Sum(p => p.Value).ToString();
        // The "P" format multiplies by 100; e.g. a ratio of 0.5 shows as 50 percent, with the
        // exact text depending on culture.
        body.FindComponent<UILabel>("Sale").text = (timeBag.PayPrice / timeBag.Price).ToString("P");
        body.FindComponent<UILabel>("PayTxt").text
            = PaymentManager.GetInstance().GetPaymentSubItem(timeBag.PayIndex).PriceStr;
        body.FindComponent<Transform>("RemoveADS").gameObject.SetActive(GlobalVars.Ads.HasBuyRemoveAds);
        body.FindComponent<Transform>("HeartMax").gameObject.SetActive(HeartManager.MaxHeartCount == 5);
    }

    public override void OnHide()
    {
        base.OnHide();
        ((CookyHudManager)HudManager.Instance).m_giftCountDownTime = m_timeBagExpireDate;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Updates only while the label is visible and an expiry is known.
        if (m_countDown != null && m_countDown.gameObject.activeSelf && m_timeBagExpireDate != DateTime.MinValue)
        {
            m_countDown.text = (m_timeBagExpireDate - GlobalVars.TimeNow).ToString();

            long remainSeconds = 0;
            bool running = false;
            m_countDown.text = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, m_timeBagExpireDate, out remainSeconds, out running);

            // When no time remains, the stored bag and the fly flag are cleared and the popup
            // closes. Resetting to MinValue stops further updates.
            if (remainSeconds == 0)
            {
                DB.DeleteKey("TimeBag");
                m_flyTime = false;
                m_timeBagExpireDate = DateTime.MinValue;
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            }
        }
    }
}
