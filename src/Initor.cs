/*
 * Sets up shared game systems at start-up, using static methods that each work through a
 * singleton. InitPetScoreColor maps block colours to pets on PetManager. CheckMapInit builds the
 * map controller once and requests two UI windows and the fly-effect manager. InitPayment fills
 * PaymentManager's item catalogue by calling AddPaymentItem for each item. It chooses the
 * catalogue from GameEnviroment.Instance.ChannelName and, for "GooglePlay", also from CurSkin,
 * sometimes setting PayingMethod, an adjustKey or a heart bonus as well. None of the methods calls
 * another, so the caller decides the order.
 */
using UnityEngine;
using Zeroth.BlockSystem;

/// <summary>
/// Holds only static methods and no fields, so none of its code needs an instance. Every effect
/// lands on objects reached through Singleton, Instance or GetInstance().
/// </summary>
public class Initor 
{
    /// <summary>
    /// Registers one mapping per pet: purple, green, blue and yellow blocks go to Pet_Anole1
    /// through Pet_Anole4, in that order. Block colours not listed get no mapping from this method.
    /// A second call repeats the same four AddPetScoreColorMapping calls; how repeated colours are
    /// handled is up to PetManager.
    /// </summary>
    public static void InitPetScoreColor()
    {
        // The block colour is the first argument and the pet the second; swapping pets between
        // these lines changes which pet a colour's score is credited to.
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Purple, PetEnum.Pet_Anole1);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Green, PetEnum.Pet_Anole2);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Blue, PetEnum.Pet_Anole3);
        PetManager.Singleton.AddPetScoreColorMapping(TBlockColor.Yellow, PetEnum.Pet_Anole4);
    }

    /// <summary>
    /// Builds the map only when MapController.Instance is null, so every later call skips the whole
    /// body. On that first pass it constructs the controller, initialises and shows the map, and
    /// requests the stage-info and in-game-notice windows. It then runs FlyEffectManager.CheckInit
    /// and, if the current stage is the first of its area, hides that area's stages.
    /// </summary>
    public static void CheckMapInit()
    {
        // This null check is the only guard; if anything later sets MapController.Instance back to
        // null, the next call runs the full setup again.
        if(MapController.Instance==null)
        {
            // The local is held as the base type TMapController and never read again. Every
            // following line reaches the controller through MapController.Instance, so those lines
            // depend on that static being non-null once this constructor has run.
            TMapController tmapController = new CookyMapController();
            
            // Init comes before ShowMapObj and before the IsAreaFirstStage query below, so both of
            // those act on a controller that has already been initialised; keep it first if these
            // steps are reordered.
            MapController.Instance.Init();
            MapController.Instance.ShowMapObj();

            // The returned window is discarded; the call is made only for its effect on
            // UIWindowManager when UIStageInfo is requested.
            UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();

            // Same pattern as the line above for UIInGameNotice: the result is dropped and only
            // the request itself matters.
            UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            
            // Reached only on the first-build path, so this method calls CheckInit once each time
            // it finds MapController.Instance null.
            FlyEffectManager.CheckInit();
            
            // Checked last, after Init and ShowMapObj, so HideAreaStages acts on stage objects
            // that were already shown; when this returns false the stages stay visible.
            if(MapController.Instance.IsAreaFirstStage())
            {
                MapController.Instance.HideAreaStages();
            }
        }
    }

    /// <summary>
    /// Fills PaymentManager's catalogue for the current build. The outer chain compares ChannelName
    /// with exact, case-sensitive string equality; any name other than "AE", "MG", "Android_Mivito"
    /// or "GooglePlay" falls to the final else. Each call passes a slot index, a label, a store
    /// product id, a price label, a numeric price, a coin count equal to the label's number (0 for
    /// packs) and PurchaseMethod.None. Nothing here clears earlier entries, so a repeat call adds
    /// the same slots again, and what that does is decided by AddPaymentItem.
    /// </summary>
    public static void InitPayment()
    {
        // The "AE" channel registers five items, slots 0 to 4, each with an empty price label. It
        // never assigns PayingMethod, so PaymentManager keeps whatever value it already holds.
        if(GameEnviroment.Instance.ChannelName == "AE")
        {
            // Slot 0 is registered with 0 coins at 0.99, the same price as slot 1's 100 coins, so
            // whatever slot 0 grants is not set through this coin argument.
            PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "MelraRel.ComeOnCooky.StartPackage", "", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "MelraRel.ComeOnCooky.100CoinsPackage", "", 0.99f, 100, PaymentManager.PurchaseMethod.None);
            // AddPaymentItem returns the PaymentItem it registered, so the chained
            // GetDefaultSubItem() sets the heart bonus on that same item. For example, slot 2 ends
            // up as 550 coins at 4.99 with AddMaxHeartCount 6; slots 3 and 4 get the same bonus,
            // and slots 0 and 1 get none.
            PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "MelraRel.ComeOnCooky.550CoinsPackage", "", 4.99f, 550, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(3, "1100 gold coins", "MelraRel.ComeOnCooky.1100CoinsPackage", "", 9.99f, 1100, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "MelraRel.ComeOnCooky.2400CoinsPackage", "", 19.99f, 2400, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
        }
        else if(GameEnviroment.Instance.ChannelName == "MG")
        {
            // This is the only branch that selects PurchaseMethod.WP_MG, and it does so before
            // adding any item. Seven slots, 0 to 6, follow, each with a dollar price label that
            // matches its numeric price.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.WP_MG;
            
            // Product ids on this channel are plain identifier strings passed through unchanged;
            // the label and numeric price beside each one are what the catalogue shows and
            // charges.
            PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "2740B32594DD376", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "92D3564934F3974", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
            // Slot 2 here carries 600 coins at 4.99 and, unlike slot 2 on "AE", gets no heart
            // bonus; on this channel the bonus starts at slot 3.
            PaymentManager.GetInstance().AddPaymentItem(2, "600 gold coins", "250AC1B83C22DC0", "$4.99", 4.99f, 600, PaymentManager.PurchaseMethod.None);
            PaymentManager.GetInstance().AddPaymentItem(3, "1300 gold coins", "DB9C940E56140FA", "$9.99", 9.99f, 1300, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(4, "2900 gold coins", "9977BC9BC24912F", "$19.99", 19.99f, 2900, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(5, "6000 gold coins", "FA8875B495C01C9", "$39.99", 39.99f, 6000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            // The top slot's label "$74.00" and price 74f are written separately; a change to one
            // has to be repeated in the other by hand.
            PaymentManager.GetInstance().AddPaymentItem(6, "16000 gold coins", "E568C4605F0A292", "$74.00", 74f, 16000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
        }
        else if(GameEnviroment.Instance.ChannelName == "Android_Mivito")
        {
            // Like "AE", this channel leaves PayingMethod unchanged and registers five slots, 0 to
            // 4, with the coin amounts 0, 100, 550, 1100 and 2400. The difference is that each
            // slot gets a dollar price label instead of an empty string.
            PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cooky.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cooky.100Coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
            // As on "AE", the heart bonus starts at slot 2 and covers slots 2 to 4.
            PaymentManager.GetInstance().AddPaymentItem(2, "550 gold coins", "com.landetro.cooky.550Coins", "$4.99", 4.99f, 550, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(3, "1100 gold coins", "com.landetro.cooky.1100Coins", "$9.99", 9.99f, 1100, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(4, "2400 gold coins", "com.landetro.cooky.2400Coins", "$19.99", 19.99f, 2400, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
        }
        else if(GameEnviroment.Instance.ChannelName == "GooglePlay")
        {
            // Unity_IAP is set before CurSkin is examined. A skin that matches none of the
            // branches below therefore leaves PayingMethod set while registering no items. Each
            // matched skin registers sixteen slots: the coin ladder 0, 100, 700, 1450, 3000, 6200
            // and 18000 in slots 0 to 6, then nine packs with coin count 0 in slots 7 to 15. Every
            // skin adds the heart bonus to slots 3 to 6 only.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.Unity_IAP;
            
            // In this skin, slots 0 to 6 each get an adjustKey, set on the returned PaymentItem.
            // The packs in slots 7 to 15 get none, so their adjustKey keeps whatever default
            // PaymentItem gives it.
            if(GameEnviroment.Instance.CurSkin == SkinName.Mola)
            {
                // With a chained assignment, the registered item is not kept afterwards; only
                // adjustKey can be set this way, which is enough for slots 0 to 2, since they take
                // no heart bonus.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cookiecrush.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "a5d92t";
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cookiecrush.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None).adjustKey = "a5d92t";

                // The coin argument, 700 here, is the amount that gets registered; the number
                // inside the product id is only part of the store key and nothing in this method
                // reads it.
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.cookiecrush.coins600", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None).adjustKey = "t0wyzr";

                // For slots 3 to 6 the item is kept in a local so that both adjustKey and the
                // default sub-item's AddMaxHeartCount can be set on it; a single chained call can
                // set only one of them.
                PaymentManager.PaymentItem paymentItem3 = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.cookiecrush.coins1300", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                paymentItem3.adjustKey = "3roasl";
                paymentItem3.GetDefaultSubItem().AddMaxHeartCount = 6;

                // The locals are declared inside this if block, so the next skin branch can reuse
                // the names paymentItem3 to paymentItem6 without a clash.
                PaymentManager.PaymentItem paymentItem4 = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.cookiecrush.coins2900", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                paymentItem4.adjustKey = "7l8mhp";
                paymentItem4.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem5 = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.cookiecrush.coins6000", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                paymentItem5.adjustKey = "7o03yt";
                paymentItem5.GetDefaultSubItem().AddMaxHeartCount = 6;

                // The top slot is 18000 coins at 99.99 and keeps the same heart bonus of 6 as
                // slots 3 to 5; the bonus does not grow with price.
                PaymentManager.PaymentItem paymentItem6 = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.cookiecrush.coins16000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                paymentItem6.adjustKey = "o54yyq";
                paymentItem6.GetDefaultSubItem().AddMaxHeartCount = 6;

                // From slot 7 on, every pack passes 0 coins. Labels such as Heart_Pack_10 are
                // plain strings, and this method derives nothing from them.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.cookiecrush.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.landetro.cookiecrush.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.landetro.cookiecrush.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.landetro.cookiecrush.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.landetro.cookiecrush.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.landetro.cookiecrush.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.landetro.cookiecrush.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.landetro.cookiecrush.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.landetro.cookiecrush.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
            {
                // This skin gives every slot from 0 to 15 an adjustKey. All price labels except
                // slot 0's use the ￥ sign with a matching numeric price, such as "￥6" with 6f,
                // while slot 0 keeps "$0.99" with 0.99f.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.candyworld.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "7ujg2d";
                // The numeric price follows the label's currency, so here 6f means 6 in that
                // currency, not 6 dollars; any comparison across skins has to take the currency
                // into account.
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.candyworld.coins100", "￥6", 6f, 100, PaymentManager.PurchaseMethod.None).adjustKey = "92j0yr";

                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.candyworld.coins600", "￥28", 28f, 700, PaymentManager.PurchaseMethod.None).adjustKey = "5z0rm3";

                // Slots 3 to 6 use the same local-variable pattern as the previous skin, setting
                // adjustKey and the heart bonus of 6 on each.
                PaymentManager.PaymentItem paymentItem3 = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.candyworld.coins1300", "￥58", 58f, 1450, PaymentManager.PurchaseMethod.None);
                paymentItem3.adjustKey = "mv38h5";
                paymentItem3.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem4 = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.candyworld.coins2900", "￥128", 128f, 3000, PaymentManager.PurchaseMethod.None);
                paymentItem4.adjustKey = "ks3rgp";
                paymentItem4.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem5 = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.candyworld.coins6000", "￥248", 248f, 6200, PaymentManager.PurchaseMethod.None);
                paymentItem5.adjustKey = "yix6kg";
                paymentItem5.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem6 = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.candyworld.coins16000", "￥588", 588f, 18000, PaymentManager.PurchaseMethod.None);
                paymentItem6.adjustKey = "vu8a3i";
                paymentItem6.GetDefaultSubItem().AddMaxHeartCount = 6;

                // Unlike the previous skin, the packs in slots 7 to 15 also get adjustKey values,
                // assigned by chaining onto the returned item.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.candyworld.pack3", "￥8", 8f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "gi38cr";
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.candyworld.pack4", "￥18", 18f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "cmywlv";
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.candyworld.pack5", "￥18", 18f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "gryww1";
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.candyworld.pack6", "￥88", 88f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "bb8p8r";
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.candyworld.pack7", "￥28", 28f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "s6xeff";
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.candyworld.pack8", "￥48", 48f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "cglfjc";
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.candyworld.pack9", "￥108", 108f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "ujf4t0";
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.candyworld.pack10", "￥248", 248f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "j6njea";
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.candyworld.pack11", "￥8", 8f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "7ujg2d";
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
            {
                // This is the only skin that branches again, on EditorChannel. Channel.GooglePlay
                // selects one set of product ids, and any other value selects a second set. Both
                // sets share slots, labels, prices, coin counts and heart bonuses, and neither
                // assigns adjustKey.
                if(GameEnviroment.Instance.EditorChannel == Channel.GooglePlay)
                {
                    // PayingMethod was already set to Unity_IAP above, so both sets of ids below
                    // are registered under that method.
                    PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.gardetec.sweet.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.gardetec.sweet.candy.cookie.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.gardetec.sweet.candy.cookie.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    // In this skin the heart bonus starts at slot 3 with 1450 coins at 9.99; slot
                    // 2 with 700 coins gets none.
                    PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.gardetec.sweet.candy.cookie.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.gardetec.sweet.candy.cookie.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.gardetec.sweet.candy.cookie.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.gardetec.sweet.candy.cookie.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    // Slot 7's price label is written "$.99" while its numeric price is 0.99f;
                    // only the label text differs from slot 15's "$0.99".
                    PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.gardetec.sweet.candy.cookie.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.gardetec.sweet.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.gardetec.sweet.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.gardetec.sweet.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.gardetec.sweet.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.gardetec.sweet.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.gardetec.sweet.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.gardetec.sweet.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.gardetec.sweet.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                }
                else
                {
                    // Reached for any EditorChannel other than Channel.GooglePlay, even though
                    // ChannelName was already "GooglePlay" to get here. Only the product id prefix
                    // differs from the set above.
                    PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.zalletor.candy.cookie.free.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.zalletor.candy.cookie.free.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.zalletor.candy.cookie.free.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                    // The heart bonus again covers slots 3 to 6, identical to the other
                    // EditorChannel set, so a change to one set usually needs the same change in
                    // the other.
                    PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.zalletor.candy.cookie.free.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.zalletor.candy.cookie.free.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.zalletor.candy.cookie.free.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.zalletor.candy.cookie.free.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                    PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.zalletor.candy.cookie.free.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.zalletor.candy.cookie.free.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.zalletor.candy.cookie.free.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.zalletor.candy.cookie.free.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.zalletor.candy.cookie.free.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.zalletor.candy.cookie.free.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.zalletor.candy.cookie.free.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.zalletor.candy.cookie.free.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                    PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.zalletor.candy.cookie.free.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                }
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
            {
                // Same sixteen-slot layout with dollar prices, heart bonus on slots 3 to 6 and no
                // adjustKey; only the product id prefix sets it apart.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.cookieblast.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.cookieblast.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.cookieblast.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.cookieblast.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.cookieblast.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.cookieblast.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.cookieblast.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                // The packs in slots 7 to 15 keep the same labels and prices as the other skins;
                // only the ids change.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.cookieblast.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.cookieblast.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.cookieblast.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.cookieblast.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.cookieblast.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.cookieblast.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.cookieblast.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.cookieblast.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.cookieblast.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
            {
                // Same sixteen-slot layout as the branch above, with its own product id prefix and
                // no adjustKey.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.lorrofen.fishcrush.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.lorrofen.fishcrush.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.lorrofen.fishcrush.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.lorrofen.fishcrush.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.lorrofen.fishcrush.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.lorrofen.fishcrush.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.lorrofen.fishcrush.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                // Slot 7 here again pairs the label "$.99" with the numeric price 0.99f.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.lorrofen.fishcrush.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.lorrofen.fishcrush.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.lorrofen.fishcrush.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.lorrofen.fishcrush.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.lorrofen.fishcrush.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.lorrofen.fishcrush.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.lorrofen.fishcrush.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.lorrofen.fishcrush.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.lorrofen.fishcrush.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
            {
                // This skin's product ids end with the item's price, as in ".0.99", but the
                // separate numeric argument is the price that gets registered. Every slot from 0
                // to 15 gets an adjustKey.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.jewel.mania.crush.pop.free.starterpack.0.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "pkjnt0";
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.jewel.mania.crush.pop.free.100coins.0.99", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None).adjustKey = "htf6fz";

                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.jewel.mania.crush.pop.free.700coins.4.99", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None).adjustKey = "odtyhk";
                
                // Slots 3 to 6 use locals so each can receive both an adjustKey and
                // AddMaxHeartCount 6; the bonus is the same at 1450 coins as at 18000.
                PaymentManager.PaymentItem paymentItem3 = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.jewel.mania.crush.pop.free.1450coins.9.99", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                paymentItem3.adjustKey = "s2gc3o";
                paymentItem3.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem4 = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.jewel.mania.crush.pop.free.3000coins.19.99", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                paymentItem4.adjustKey = "46qwbe";
                paymentItem4.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem5 = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.jewel.mania.crush.pop.free.6200coins.39.99", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                paymentItem5.adjustKey = "e0guk4";
                paymentItem5.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem6 = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.jewel.mania.crush.pop.free.18000coins.99.99", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                paymentItem6.adjustKey = "4og3on";
                paymentItem6.GetDefaultSubItem().AddMaxHeartCount = 6;

                // From slot 7 the ids name the pack and its price instead of using packN
                // numbering; nothing in this method derives the slot from the id.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.jewel.mania.crush.pop.free.supervaluable.0.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "5hgn0y";
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.jewel.mania.crush.pop.free.economypack.4.99", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "fymi6g";
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.jewel.mania.crush.pop.free.heartpack.9.99", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "vj0j6d";
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.jewel.mania.crush.pop.free.levelpack.29.99", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "7ls73n";

                // Slots 11 to 14 follow the same chained adjustKey form as slots 7 to 10.
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.jewel.mania.crush.pop.free.limitedvaluable.4.99", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "2dl8ly" ;
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.jewel.mania.crush.pop.free.limitedneed.14.99", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "953sxw" ;
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.jewel.mania.crush.pop.free.limitedfans.29.99", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "726vfx" ;
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.jewel.mania.crush.pop.free.limitedluxury.49.99", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "58i6li" ;

                // Slot 15 is the lowest-priced pack at 0.99 and closes this skin's list with its
                // own adjustKey.
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.jewel.mania.crush.pop.free.steppack.0.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "kvo3w6";
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.CandyMania)
            {
                // Every slot gets an adjustKey, in the same pattern as the previous skin: chained
                // for slots 0 to 2 and 7 to 15, through a local for slots 3 to 6, which also get
                // the heart bonus.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.candy.mania.cookie.jam.free.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "hyejfj";
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.candy.mania.cookie.jam.free.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None).adjustKey = "s3nkp1";
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.candy.mania.cookie.jam.free.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None).adjustKey = "c8m6jm";

                // The local keeps the item returned by AddPaymentItem so that a second property
                // can be set on it after adjustKey.
                PaymentManager.PaymentItem paymentItem3 = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.candy.mania.cookie.jam.free.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                paymentItem3.adjustKey = "yyl4qc";
                paymentItem3.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem4 = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.candy.mania.cookie.jam.free.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                paymentItem4.adjustKey = "2bfvfq";
                paymentItem4.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem5 = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.candy.mania.cookie.jam.free.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                paymentItem5.adjustKey = "ex36it";
                paymentItem5.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem6 = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.candy.mania.cookie.jam.free.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                paymentItem6.adjustKey = "v4regs";
                paymentItem6.GetDefaultSubItem().AddMaxHeartCount = 6;

                // The adjustKey strings are passed through as written; this method does not check
                // them against other slots or skins.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.candy.mania.cookie.jam.free.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "6emvez";
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.candy.mania.cookie.jam.free.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "nywkqg";
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.candy.mania.cookie.jam.free.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "n4tjms";
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.candy.mania.cookie.jam.free.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "lhqx2r";
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.candy.mania.cookie.jam.free.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "7ffur5";
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.candy.mania.cookie.jam.free.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "vmvyoz";
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.candy.mania.cookie.jam.free.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "qinlqa";
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.candy.mania.cookie.jam.free.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "2pmn8k";
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.candy.mania.cookie.jam.free.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "2aen7w";
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
            {
                // Product ids here start with a numeric prefix and end with the price digits
                // without a decimal point, such as 499 for 4.99. No adjustKey is set, and the
                // heart bonus goes to slots 3 to 6.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "600112.jelly.jam.fruit.match.cookie.starterpack.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "600112.jelly.jam.fruit.match.cookie.coins100.099", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "600112.jelly.jam.fruit.match.cookie.coins700.499", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                // The coin count 1450 and the heart bonus are set through the arguments and the
                // chained call, not taken from the id's trailing digits.
                PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "600112.jelly.jam.fruit.match.cookie.coins1450.999", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "600112.jelly.jam.fruit.match.cookie.coins3000.1999", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "600112.jelly.jam.fruit.match.cookie.coins6200.3999", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "600112.jelly.jam.fruit.match.cookie.coins18000.9999", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                // Slot 7 pairs the label "$.99" with 0.99f, as in the other dollar skins.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "600112.jelly.jam.fruit.match.cookie.pack3.99", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "600112.jelly.jam.fruit.match.cookie.pack4.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "600112.jelly.jam.fruit.match.cookie.pack5.999", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "600112.jelly.jam.fruit.match.cookie.pack6.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "600112.jelly.jam.fruit.match.cookie.pack7.499", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "600112.jelly.jam.fruit.match.cookie.pack8.1499", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "600112.jelly.jam.fruit.match.cookie.pack9.2999", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "600112.jelly.jam.fruit.match.cookie.pack10.4999", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "600112.jelly.jam.fruit.match.cookie.pack11.99", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
            {
                // Registers the same sixteen slots with an adjustKey on every one. The key strings
                // are taken as written and not looked up or checked here.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.farm.crush.candy.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "hyejfj";
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.farm.crush.candy.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None).adjustKey = "s3nkp1" ;
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.farm.crush.candy.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None).adjustKey = "c8m6jm" ;

                // Slots 3 to 6 again combine adjustKey with AddMaxHeartCount 6 through a local
                // variable.
                PaymentManager.PaymentItem paymentItem3 = PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.farm.crush.candy.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None);
                paymentItem3.adjustKey = "yyl4qc";
                paymentItem3.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem4 = PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.farm.crush.candy.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None);
                paymentItem4.adjustKey = "2bfvfq";
                paymentItem4.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem5 = PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.farm.crush.candy.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None);
                paymentItem5.adjustKey = "ex36it";
                paymentItem5.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.PaymentItem paymentItem6 = PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.farm.crush.candy.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None);
                paymentItem6.adjustKey = "v4regs";
                paymentItem6.GetDefaultSubItem().AddMaxHeartCount = 6;

                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.landetro.farm.crush.candy.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None).adjustKey = "6emvez";
                // Slots 8 to 15 pass the same kinds of arguments as the other skins; only the
                // spacing in these calls differs.
                PaymentManager.GetInstance().AddPaymentItem(8,"Economy_Pack_5", "com.landetro.farm.crush.candy.pack4", "$4.99", 4.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "nywkqg";
                PaymentManager.GetInstance().AddPaymentItem(9,"Heart_Pack_10", "com.landetro.farm.crush.candy.pack5", "$9.99", 9.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "n4tjms";
                PaymentManager.GetInstance().AddPaymentItem(10,"Level_Pack_30", "com.landetro.farm.crush.candy.pack6", "$29.99", 29.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "lhqx2r";
				PaymentManager.GetInstance().AddPaymentItem(11,"Limited_Valuable_5", "com.landetro.farm.crush.candy.pack7", "$4.99", 4.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "7ffur5";
                PaymentManager.GetInstance().AddPaymentItem(12,"Limited_Need_15", "com.landetro.farm.crush.candy.pack8", "$14.99", 14.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "vmvyoz";
                PaymentManager.GetInstance().AddPaymentItem(13,"Limited_Fans_30", "com.landetro.farm.crush.candy.pack9", "$29.99", 29.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "qinlqa";
                PaymentManager.GetInstance().AddPaymentItem(14,"Limited_Luxury_50", "com.landetro.farm.crush.candy.pack10", "$49.99", 49.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "2pmn8k";
                PaymentManager.GetInstance().AddPaymentItem(15,"Step_Pack_1", "com.landetro.farm.crush.candy.pack11", "$0.99", 0.99f , 0, PaymentManager.PurchaseMethod.None).adjustKey = "2aen7w";
            }
            else if(GameEnviroment.Instance.CurSkin == SkinName.FruitBlast)
            {
                // Last skin branch: dollar prices, no adjustKey and heart bonus on slots 3 to 6. A
                // CurSkin value not matched by this or any earlier branch registers nothing.
                PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.fruit.sweet.candy.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.fruit.sweet.candy.cookie.coins100", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.fruit.sweet.candy.cookie.coins700", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.fruit.sweet.candy.cookie.coins1450", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.fruit.sweet.candy.cookie.coins3000", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.fruit.sweet.candy.cookie.coins6200", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.fruit.sweet.candy.cookie.coins18000", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
                // As in the other skins, the packs in slots 7 to 15 pass a coin count of 0 and no
                // heart bonus.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable_1", "com.fruit.sweet.candy.cookie.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack_5", "com.fruit.sweet.candy.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(9, "Heart_Pack_10", "com.fruit.sweet.candy.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack_30", "com.fruit.sweet.candy.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(11, "Limited_Valuable_5", "com.fruit.sweet.candy.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(12, "Limited_Need_15", "com.fruit.sweet.candy.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(13, "Limited_Fans_30", "com.fruit.sweet.candy.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(14, "Limited_Luxury_50", "com.fruit.sweet.candy.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack_1", "com.fruit.sweet.candy.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            }
        }
        else 
        {
            // Every channel name not matched above ends up here, including an empty or unexpected
            // one. PayingMethod becomes Unity_IAP, as in the "GooglePlay" branch, and slots 0 to 6
            // are always registered with the coin ladder 0, 100, 700, 1450, 3000, 6200 and 18000.
            PaymentManager.GetInstance().PayingMethod = PaymentManager.PurchaseMethod.Unity_IAP;
            
            PaymentManager.GetInstance().AddPaymentItem(0, "starter package", "com.landetro.cookie.starterpack", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            PaymentManager.GetInstance().AddPaymentItem(1, "100 gold coins", "com.landetro.cookie.100coins", "$0.99", 0.99f, 100, PaymentManager.PurchaseMethod.None);
            PaymentManager.GetInstance().AddPaymentItem(2, "700 gold coins", "com.landetro.cookie.700coins", "$4.99", 4.99f, 700, PaymentManager.PurchaseMethod.None);
            // As in the "GooglePlay" skins, the heart bonus of 6 goes to slots 3 to 6 and not to
            // slots 0 to 2.
            PaymentManager.GetInstance().AddPaymentItem(3, "1450 gold coins", "com.landetro.cookie.1450coins", "$9.99", 9.99f, 1450, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(4, "3000 gold coins", "com.landetro.cookie.3000coins", "$19.99", 19.99f, 3000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(5, "6200 gold coins", "com.landetro.cookie.6200coins", "$39.99", 39.99f, 6200, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;
            PaymentManager.GetInstance().AddPaymentItem(6, "18000 gold coins", "com.landetro.cookie.18000coins", "$99.99", 99.99f, 18000, PaymentManager.PurchaseMethod.None).GetDefaultSubItem().AddMaxHeartCount = 6;

            // OpenGift adds eight packs, in slots 7, 8 and 10 to 15, whose labels drop the numeric
            // suffix used in other branches. With OpenGift false the catalogue holds eight items,
            // slots 0 to 6 plus slot 9, and with it true it holds all sixteen slots, 0 to 15.
            if (GameEnviroment.Instance.OpenGift)
            {
                // These packs pass 0 coins and no adjustKey or heart bonus, matching the pack
                // entries in the skin branches except for their labels.
                PaymentManager.GetInstance().AddPaymentItem(7, "Super_Valuable", "com.landetro.cookie.pack3", "$.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(8, "Economy_Pack", "com.landetro.cookie.pack4", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(10, "Level_Pack", "com.landetro.cookie.pack6", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(11, "Mega_Valuable", "com.landetro.cookie.pack7", "$4.99", 4.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(12, "Mega_Need", "com.landetro.cookie.pack8", "$14.99", 14.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(13, "Mega_Fans", "com.landetro.cookie.pack9", "$29.99", 29.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(14, "Mega_Luxury", "com.landetro.cookie.pack10", "$49.99", 49.99f, 0, PaymentManager.PurchaseMethod.None);
                PaymentManager.GetInstance().AddPaymentItem(15, "Step_Pack", "com.landetro.cookie.pack11", "$0.99", 0.99f, 0, PaymentManager.PurchaseMethod.None);
            }
            // Slot 9 sits outside the OpenGift check, so it is registered whether or not that flag
            // is set, and it is always the last call this method makes.
            PaymentManager.GetInstance().AddPaymentItem(9,"Heart_Pack", "com.landetro.cookie.pack5", "$9.99", 9.99f, 0, PaymentManager.PurchaseMethod.None);
        }
    }
}
