/// <summary>
/// The skins the game can be built in. Default is the plain skin, value 0.
/// </summary>
public enum SkinName
{
    Default = 0,
    Candycraze,
    CandyWorld,
    FishCrush,
    CookieBlast,
    DessertCrush,
    JewelMania,
    CandyMania,
    FarmCrush,
    JellyJam,
    FruitBlast,
    Mola,
    CookieCrush,
    Match3,
}

/// <summary>
/// The store a build is made for, as set in the editor.
/// </summary>
public enum Channel
{
    GooglePlay,
    RalsaVio,
    oppo_India,
}

/// <summary>
/// The language of the game's texts. English is 0.
/// </summary>
public enum Language
{
    English = 0,
    Chinese,
    Thailand,
}

/// <summary>
/// The text styles that LabelColor gives a label, per skin.
/// </summary>
public enum ColorEnum
{
    MainBtn,
    BaseColor,
    BoardText,
    BoardText2,
}

/// <summary>
/// The build's settings: channel, skin, language, version and the feature switches. The values
/// below are this build's settings; the version numbers are then set per skin by
/// CustomConfig.InitVersionCode when the environment is first used.
/// </summary>
public partial class GameEnviroment
{
    private static GameEnviroment s_instance;

    public static GameEnviroment Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameEnviroment();
                CustomConfig.InitVersionCode();
            }
            return s_instance;
        }
    }

    /// <summary>The channel this build is published on; GetChannelName returns it.</summary>
    private string m_channelSetting = "GooglePlay";

    public string ChannelName = string.Empty;
    public Channel EditorChannel = Channel.GooglePlay;
    public SkinName CurSkin = SkinName.CandyWorld;
    public Language CurLanguage = Language.English;

    public int clientVersionNumber = 100;
    public string VersionString = "100";
    public string GAVersion = "1.0.0";
    public string TA_AppId = string.Empty;
    public string Currency = "USD";

    public bool useLoginUI = true;
    public bool EnableGA = true;
    public bool FastEnter = false;
    public bool OffLineMode = true;
    public bool UseChallenge = true;
    public bool UseShaderEffects = false;
    public bool ABTestIncreaseIAP = false;
    public bool TestAD = false;
    public bool DisableRewardedVideoIntervalControll = false;

    public bool OpenGift = true;
    public bool OpenGiftGuide = true;
    public bool OpenDoubleCoins = true;
    public bool OpenPlaneBomb = true;
    public bool OpenTimeStage = true;
    public bool EnableRiddleStage = true;
    public bool EnableStarterPack = true;
    public bool PurchaseExtraHeart = true;
    public bool useComic = true;
    public bool useMiniMap = true;

    /// <summary>1 hides the store's buy buttons.</summary>
    public int HideStore = 0;
    public bool HoldingBannerInGame = false;
    public System.Collections.Generic.List<AdParameters> AdsPlatform = new System.Collections.Generic.List<AdParameters>();
    /// <summary>Screen rows kept free for a banner that stays on screen.</summary>
    public float HoldingBannerHeightReduce = 0f;

    /// <summary>0 on devices with little memory (fewer effects), otherwise 1; set while loading.</summary>
    public int EffectLevel = 1;
    /// <summary>Purchases in total from which ads are removed, in the store's currency.</summary>
    public float PurchaseRemoveAds = 4.99f;
    /// <summary>The width of one map area's column in UIBlockerSelector.</summary>
    public float BlockerSelectorWidth = 640f;

    public string GetChannelName()
    {
        return m_channelSetting;
    }
}
