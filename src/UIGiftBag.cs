/*
 * Shows the configured gift bag with id 3 in a pop-up. OnShow fills up to three reward slots and
 * the price labels from that bag. OK buys it through UIStore.BuyGiftBag and closes the pop-up
 * after the purchase callback, while Close simply closes it.
 */
using System.Linq;
using UnityEngine;
using Happy.UI;
using GameAnalyticsSDK.Wrapper;
using EventHunterClient;

public class UIGiftBag : UIWindow
{
    UILabel m_priceOld;
    UILabel m_priceNow;
    UILabel m_price;

    #region Overrides

    public override void OnCreate()
    {
        base.OnCreate();
        m_priceOld = GetChildComponent<UILabel>("PriceOld");
        m_priceNow = GetChildComponent<UILabel>("PriceNow");
        m_price = GetChildComponent<UILabel>("PriceTxt");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(3, () =>
            {
                // The close is deferred by 0.01 seconds through Timer.AddDelayFunc instead of
                // running inside the purchase callback.
                Timer.AddDelayFunc(0.01f, () =>
                {
                    LoginState.Instance.ClosePopUpWindow();
                });
            });
        });
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();

        // OnShow assumes bag 3 exists in the config, since it is dereferenced without a check.
        GiftBag bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 3);
        Transform itemParent = GetChildComponent<Transform>("ItemTrans");

        // The slots are named Item1 to Item3, so rewards beyond the third are not displayed and
        // unused slots are hidden.
        for (int i = 0; i < 3; ++i)
        {
            Transform item = itemParent.FindComponent<Transform>("Item" + (i + 1));

            if (bag.Rewards.Items.Count > i)
            {
                item.gameObject.SetActive(true);
                item.FindComponent<UISprite>("ItemImg").spriteName = bag.Rewards.Items[i].ItemId.ToString();
                var leftTime = item.FindComponent<Transform>("TimeLimited");
                var numText = item.FindChild<UILabel>("ItemNum");
                leftTime.gameObject.SetActive(bag.Rewards.Items[i].TimeLimit > 0);
                numText.text = bag.Rewards.Items[i].Value.ToString();
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        m_priceOld.text = string.Format(Localization.Get("PriceFormat"), bag.Price);
        m_priceNow.text = string.Format(Localization.Get("PriceFormat"), bag.PayPrice);
        // Shows Price divided by PayPrice as a percentage. For example, Price 10 and PayPrice 5
        // give 2, shown as 200%.
        GetChildComponent<UILabel>("SaleTxt1").text = (bag.Price / bag.PayPrice).ToString("P0");
        m_price.text = string.Format(Localization.Get("PriceFormat"), bag.PayPrice);
    }

    #endregion
}
