/*
 * Holds game-wide static settings: defaults, per-skin version values, and values read from a
 * ConfigOperator. InitVersionCode picks the client version number, version string and analytics
 * version from the current skin and, for two skins, the editor channel. Init reads the guide
 * rewards and the stage thresholds for the lucky draw, gift and failed-level video.
 * InitBuildConfig reads the coin tables into this class and the map area end positions into
 * CapsConfig.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomConfig {
    public static string ProjectCode = "ComeOnCooky";

    public static float LukyDrawStartSpeed = 800;//开始
    public static float LuckyDrawAccelerate = -80;//加速
    
    /// <summary>
    /// Default stage thresholds; Init overwrites all three with config values.
    /// </summary>
    public static int OpenLuckyDrawStage = 25;
    public static int OpenGiftStage = 0;
    public static int OpenFailWatchVideoStage = 0;

    public static int DrawCoin = 35;

    public static void InitVersionCode() {
        // A skin not listed in this chain leaves the version values unchanged.
        if (GameEnviroment.Instance.CurSkin == SkinName.Candycraze) {
            GameEnviroment.Instance.clientVersionNumber = 733172;
            GameEnviroment.Instance.VersionString = "733172";
            GameEnviroment.Instance.GAVersion = "7.3.3172";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld) {
            if (GameEnviroment.Instance.EditorChannel == Channel.GooglePlay) {
                GameEnviroment.Instance.clientVersionNumber = 7520000;
                GameEnviroment.Instance.VersionString = "7530000";
                GameEnviroment.Instance.GAVersion = "7.53.0000";
            } else {
                GameEnviroment.Instance.clientVersionNumber = 1003115;
                GameEnviroment.Instance.VersionString = "1003115";
                GameEnviroment.Instance.GAVersion = "1.0.3115";
            }
        } else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush) {
            GameEnviroment.Instance.clientVersionNumber = 740000;
            GameEnviroment.Instance.VersionString = "740000";
            GameEnviroment.Instance.GAVersion = "7.4.0000";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast) {
            GameEnviroment.Instance.clientVersionNumber = 190000;
            GameEnviroment.Instance.VersionString = "190000";
            GameEnviroment.Instance.GAVersion = "1.9.0000";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush) {
            // For this skin only the two channels checked below set values; any other channel
            // leaves them unchanged.
            if (GameEnviroment.Instance.EditorChannel == Channel.GooglePlay) {
                GameEnviroment.Instance.clientVersionNumber = 753;
                GameEnviroment.Instance.VersionString = "753";
                GameEnviroment.Instance.GAVersion = "7.5.3";

            } else if (GameEnviroment.Instance.EditorChannel == Channel.RalsaVio) {
                GameEnviroment.Instance.clientVersionNumber = 683;
                GameEnviroment.Instance.VersionString = "683";
                GameEnviroment.Instance.GAVersion = "6.8.3";
            }
        } else if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania) {
            GameEnviroment.Instance.clientVersionNumber = 190000;
            GameEnviroment.Instance.VersionString = "190000";
            GameEnviroment.Instance.GAVersion = "1.9.0000";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.CandyMania) {
            GameEnviroment.Instance.clientVersionNumber = 120;
            GameEnviroment.Instance.VersionString = "1.2.0";
            GameEnviroment.Instance.GAVersion = "1.2.0";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush) {
            GameEnviroment.Instance.clientVersionNumber = 110;
            GameEnviroment.Instance.VersionString = "1.1.0";
            GameEnviroment.Instance.GAVersion = "1.1.0";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam) {
            GameEnviroment.Instance.clientVersionNumber = 104;
            GameEnviroment.Instance.VersionString = "104";
            GameEnviroment.Instance.GAVersion = "1.0.4";
        } else if (GameEnviroment.Instance.CurSkin == SkinName.FruitBlast) {
            GameEnviroment.Instance.clientVersionNumber = 100;
            GameEnviroment.Instance.VersionString = "100";
            GameEnviroment.Instance.GAVersion = "1.0.0";
        }
    }

    public static void Init(ConfigOperator config) {
        var guideRewardStr = config.GetStringValue("GuideRewards");
        // Pieces are split on "|" with empty ones dropped, so "a||b" gives two rewards; each is
        // appended to GuideRewards without clearing it first.
        var splits = guideRewardStr.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < splits.Length; i++) {
            GuideRewards.Add(CapsConfig.TranslateStrToRewards(splits[i]));
        }

        OpenLuckyDrawStage = config.GetIntValue("OpenLuckyDrawStage");
        OpenGiftStage = config.GetIntValue("OpenGiftStage");
        OpenFailWatchVideoStage = config.GetIntValue("OpenFailWatchVideoStage");
    }

    /// <summary>
    /// Null until InitBuildConfig finds a non-empty CoinBase value; an empty value keeps the
    /// previous array, and CoinExtra follows the same rule.
    /// </summary>
    public static int[] CoinBase;

    public static int[] CoinExtra;

    public static readonly string BeeEatEffect = "MilkPotbrokenEffect";

    /// <summary>
    /// Filled by Init, one entry per non-empty "|" piece.
    /// </summary>
    public static List<GameRewards> GuideRewards = new List<GameRewards>();

    public static void InitBuildConfig(ConfigOperator config) {
        string coinBaseStr = config.GetStringValue("CoinBase");
        if (!string.IsNullOrEmpty(coinBaseStr)) {
            // Example: "10,20,30" gives {10, 20, 30}; the array length equals the number of
            // comma-separated pieces, empty pieces included.
            var array = coinBaseStr.Split(',');
            CoinBase = new int[array.Length];
            for (int i = 0; i < CoinBase.Length; i++) {
                CoinBase[i] = array[i].ToInt();
            }
        }

        string coinExtraStr = config.GetStringValue("CoinExtra");
        if (!string.IsNullOrEmpty(coinExtraStr)) {
            var array = coinExtraStr.Split(',');
            CoinExtra = new int[array.Length];
            for (int i = 0; i < CoinExtra.Length; i++) {
                CoinExtra[i] = array[i].ToInt();
            }
        }

        // The map area end positions go into CapsConfig, not into this class, and an empty value
        // leaves the existing array in place.
        var mapAreaEndPosZStr = config.GetStringValue("MapAreaEndPosZ");
        if (!string.IsNullOrEmpty(mapAreaEndPosZStr)) {
            var arr = mapAreaEndPosZStr.Split(',');
            CapsConfig.MapAreaEndPoszArray = new float[arr.Length];
            for (int i = 0; i < CapsConfig.MapAreaEndPoszArray.Length; i++) {
                // Convert.ToSingle parses with the invariant culture (a point before the decimals)
                // and throws on text it cannot parse.
                CapsConfig.MapAreaEndPoszArray[i] = System.Convert.ToSingle(arr[i], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
