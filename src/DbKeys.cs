/// <summary>
/// Names of the save keys that are read through a constant. Each name is the same key that other
/// code writes as a literal (for example "Coins" or "StageAvailableCount").
/// </summary>
public static class DbKeys
{
    public const string HAS_BUY_START_PACK = "HasBuyStartPack";
    public const string STAGE_AVAILABLE_COUNT = "StageAvailableCount";
    public const string FINISHED_STAGE_COUNT = "FinishedStageCount";
    public const string CUR_MISSION_PROGRESS = "CurMissionProgress";
    public const string PET_POINT = "PetPoint";
    public const string COINS = "Coins";
    public const string FREE_ITEMS = "FreeItems";
    public const string VIP_START_DAY = "VipStartDay";
    public const string VIP_REWARDED_DAY = "VipRewardedDay";
    public const string DAILY_GET_REWARD_DAY = "DailyGetRewardDay";
    public const string DAILY_REWARDED_DAY = "DailyRewardedDay";
}
