using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's configuration, read from the text tables in Resources/Config (or the server's copies
/// of them): the key-value table GameConfig (stage count, map areas, the stages that open features,
/// the board's speeds, and what CustomConfig reads), the items, gift packs, blockers, hard stages,
/// area tips and the pay and hard score tables. The names and timings of the board's effects are
/// fixed here.
/// </summary>
public class CapsConfig
{
    /// <summary>A blocker on the map: it holds back Stage until the player has UnLockStar stars or UnLockUser friends' help.</summary>
    public class BlockerData
    {
        public int Stage;
        public int UnLockStar;
        public int UnLockUser;
    }

    /// <summary>A stage drawn and played as a hard stage.</summary>
    public class HardStage
    {
        public int StageNum;
    }

    /// <summary>One row of a score table: the change it makes (or the threshold it sets) and how often it counts (0 for always).</summary>
    public class ScoreValue
    {
        public float val;
        public int maxCount;
    }

    public static CapsConfig Instance { get; private set; }

    #region Board effects
    public const string EatEffect = "EatEffect";
    public const string BombEatEffect = "BombEatEffect";
    public const string BombEffect = "BombEffect";
    public const string RainbowEatEffect = "RainbowEatEffect";
    public const string LineDir0BombEffect = "Dir0Effect";
    public const string LineDir1BombEffect = "Dir1Effect";
    public const string LineXBombEffect = "XBombEffect";
    public const string WenXingEatEffect = "WenXingEatEffect";
    public const string AddSpecialEffect = "AddSpecialEffect";
    public const string PlaneBomb = "PlaneBombEffect";

    public const string EatAnim = "Eat";
    public const string BombEatAnim = "BombEat";
    public const string LineEatDir0Anim = "LineEatDir0";
    public const string LineEatDir1Anim = "LineEatDir1";
    public const string RainbowEatAnim = "RainbowEat";
    public const string Rainbow_Bomb_EatAnim = "RainbowBombEat";

    public const float EatLineEffectStartDelay = 0.1f;
    public const float EatLineEffectInterval = 0.05f;
    public const float EatBombEffectStartDelay = 0.1f;
    public const float EatBigBombEffectStartDelay = 0.2f;
    public const float BombEffectInterval = 0.05f;
    public const float EffectAllDirBigTime = 0.6f;
    public const float Rainbow_EffectStartDelay = 0.1f;
    public const float Rainbow_EffectFlyDuration = 0.3f;
    public const float Rainbow_Rainbow_StartDelay = 0.2f;
    public const float Rainbow_Rainbow_EffectFlyDuration = 0.4f;
    public const float Rainbow_Eat_Duration = 0.5f;

    public const int EatCagePoint = 500;
    public const int EatChocolate = 100;
    public const int EatStonePoint = 1000;
    public const int EatWenXiang = 1000;
    public const int FruitDropDown = 10000;
    #endregion

    public static int TotalStageCount = 40;
    /// <summary>The last stage of each map area.</summary>
    public static int[] MapAreaEndStageArray;
    /// <summary>The depth at which each map area ends in the 3D map (CustomConfig.InitBuildConfig).</summary>
    public static float[] MapAreaEndPoszArray;
    public static List<HardStage> HardStages = new List<HardStage>();
    public static List<BlockerData> Blockers = new List<BlockerData>();
    /// <summary>The blockers standing in each map area, indexed by area.</summary>
    public static List<BlockerData>[] MapBlockers = new List<BlockerData>[0];
    /// <summary>The items indexed by (int)PurchasedItem.</summary>
    public static GameItem[] GameItems = new GameItem[0];
    public static List<GiftBag> GiftBags = new List<GiftBag>();
    public static List<StoryData> AreaTips = new List<StoryData>();
    /// <summary>The coins for each challenge stage on its first pass, and on later passes.</summary>
    public static int[] ChallengeFirstReward;
    public static int[] ChallengeReward;

    /// <summary>The key-value table GameConfig.</summary>
    public ConfigOperator Config { get; private set; }

    public int OpenChallengeStageNum;
    public int OpenDailyRewardsStageNum;
    public int OpenMissionStageNum;

    public float DropSpeed;
    public float DropAcc;
    public float SlideSpeed;
    public float EatTime;

    /// <summary>The pay score changes and the pay level thresholds, keyed by the PayScores constants.</summary>
    public Dictionary<int, ScoreValue> PayScoresMap = new Dictionary<int, ScoreValue>();
    /// <summary>The hard score changes, keyed by the HardScores constants.</summary>
    public Dictionary<int, ScoreValue> HardScoresMap = new Dictionary<int, ScoreValue>();

    public CapsConfig()
    {
        Instance = this;
        Config = new ConfigOperator(ResourceManager.Singleton.LoadTextFile("GameConfig"));

        TotalStageCount = Config.GetIntValue("TotalStageCount");
        MapAreaEndStageArray = ToIntArray(Config.GetStringValue("MapAreaEndStage"));
        ChallengeFirstReward = ToIntArray(Config.GetStringValue("ChallengeFirstReward"));
        ChallengeReward = ToIntArray(Config.GetStringValue("ChallengeReward"));
        OpenChallengeStageNum = Config.GetIntValue("OpenChallengeStage");
        OpenDailyRewardsStageNum = Config.GetIntValue("OpenDailyRewardsStage");
        OpenMissionStageNum = Config.GetIntValue("OpenMissionStage");
        DropSpeed = Config.GetFloatValue("DropSpeed");
        DropAcc = Config.GetFloatValue("DropAcc");
        SlideSpeed = Config.GetFloatValue("SlideSpeed");
        EatTime = Config.GetFloatValue("EatTime");

        HardStages = TextTable.Singleton.GetTable("HardStages").Select(row => new HardStage { StageNum = row[0].ToInt() }).ToList();
        LoadScores("PayScores", typeof(PayScores), PayScoresMap);
        LoadScores("HardScores", typeof(HardScores), HardScoresMap);

        CustomConfig.Init(Config);
        CustomConfig.InitBuildConfig(Config);
    }

    static int[] ToIntArray(string text)
    {
        return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim().ToInt()).ToArray();
    }

    /// <summary>Reads a score table: the name of a constant of the owner, its value, how often it counts.</summary>
    static void LoadScores(string table, Type owner, Dictionary<int, ScoreValue> map)
    {
        foreach (var row in TextTable.Singleton.GetTable(table))
        {
            var field = owner.GetField(row[0].Trim());
            if (field == null)
            {
                Debug.LogError(table + ": no score " + row[0]);
                continue;
            }
            map[(int)field.GetValue(null)] = new ScoreValue { val = row[1].ToSingle(), maxCount = row.Length > 2 ? row[2].ToInt() : 0 };
        }
    }

    /// <summary>Reads the item table into GameItems, one slot for every PurchasedItem.</summary>
    public void LoadItems()
    {
        var values = (PurchasedItem[])Enum.GetValues(typeof(PurchasedItem));
        GameItems = new GameItem[values.Length];
        foreach (var item in values)
        {
            GameItems[(int)item] = new GameItem { Item = item };
        }
        foreach (var row in TextTable.Singleton.GetTable("Items"))
        {
            var item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), row[0].Trim());
            var data = GameItems[(int)item];
            data.Price = row[1].ToInt();
            data.UnLockStage = row[2].ToInt();
            data.IsStore = row[3].ToInt() == 1;
            data.StoreOrder = row[4].ToInt();
            data.UseInBag = row[5].ToInt() == 1;
        }
    }

    public void LoadGiftBag()
    {
        GiftBags = new List<GiftBag>();
        foreach (var row in TextTable.Singleton.GetTable("GiftBag"))
        {
            GiftBags.Add(new GiftBag
            {
                Id = row[0].ToInt(),
                Name = row[1].Trim(),
                type = row[2].ToInt(),
                Price = row[3].ToSingle(),
                PayPrice = row[4].ToSingle(),
                PayIndex = row[5].ToInt(),
                PayType = row[6].ToInt(),
                BuyCount = row[7].ToInt(),
                ShowInStore = row[8].ToInt() == 1,
                IsOpen = row[9].ToInt() == 1,
                Order = row[10].ToInt(),
                ImgBg = row[11].Trim(),
                Rewards = TranslateStrToRewards(row[12]),
            });
        }
    }

    /// <summary>Reads the blockers and sorts them into the map areas they stand in (the area of the stage before the one they hold back).</summary>
    public void LoadBlockerDatas()
    {
        Blockers = TextTable.Singleton.GetTable("Blockers").Select(row => new BlockerData
        {
            Stage = row[0].ToInt(),
            UnLockStar = row[1].ToInt(),
            UnLockUser = row[2].ToInt(),
        }).OrderBy(p => p.Stage).ToList();

        int areaCount = Mathf.Max(1, MapAreaEndStageArray.Length);
        MapBlockers = new List<BlockerData>[areaCount];
        for (int i = 0; i < areaCount; i++)
        {
            MapBlockers[i] = new List<BlockerData>();
        }
        foreach (var blocker in Blockers)
        {
            int area = 0;
            while (area < MapAreaEndStageArray.Length - 1 && blocker.Stage - 1 > MapAreaEndStageArray[area])
            {
                area++;
            }
            MapBlockers[area].Add(blocker);
        }
    }

    /// <summary>Reads the story tips of the map areas: area (from 1), portrait, text.</summary>
    public void LoadAreaTips()
    {
        AreaTips = TextTable.Singleton.GetTable("AreaTips").Select(row => new StoryData
        {
            BlockStage = row[0].ToInt(),
            Img = row[1].Trim(),
            Content = row[2].Trim(),
        }).ToList();
    }

    public static int GetItemPrice(PurchasedItem item)
    {
        return GameItems[(int)item].Price;
    }

    /// <summary>
    /// Reads rewards written as comma-separated entries "kind:amount[:hours]", the kind being Gold,
    /// PetPoint or an item's name, and hours the time an item lasts. For example
    /// "Gold:100,ItemInGame_Hammer:2,Item_InfiniteHeart:1:2".
    /// </summary>
    public static GameRewards TranslateStrToRewards(string text)
    {
        var rewards = new GameRewards();
        foreach (var entry in text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = entry.Trim().Split(':');
            var value = new GameRewards.RewardValue();
            value.Value = parts.Length > 1 ? parts[1].ToInt() : 0;
            value.TimeLimit = parts.Length > 2 ? parts[2].ToInt() : 0;
            if (parts[0] == "Gold")
            {
                value.Type = GameRewardType.Gold;
            }
            else if (parts[0] == "PetPoint")
            {
                value.Type = GameRewardType.PetPoint;
            }
            else
            {
                value.Type = GameRewardType.Item;
                value.ItemId = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[0]);
            }
            rewards.Items.Add(value);
        }
        return rewards;
    }
}
