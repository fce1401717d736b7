using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zeroth.BlockSystem;

/// <summary>
/// The pets: their table (PetData), the ones the player owns and their levels, the pet points
/// that pay for levels and hidden pets, the pet slots taken into a challenge, and a pet's charge
/// while it plays in a challenge level. Owned pets, slots and points are kept in the save.
/// </summary>
public class PetManager
{
    public const int MAX_PET_LEVEL = 5;
    /// <summary>Pet points to draw one hidden pet.</summary>
    private const int DRAW_PET_POINT = 500;
    /// <summary>Coins for each missing pet point.</summary>
    private const int GOLD_PER_PET_POINT = 2;
    private const int CHALLENGE_SLOT_COUNT = 3;

    public static PetManager Singleton { get; private set; }

    /// <summary>Every pet, in the order of the table.</summary>
    public List<PetData> PetsList = new List<PetData>();
    /// <summary>The owned pets by id.</summary>
    public Dictionary<PetEnum, PetObj> MyPets = new Dictionary<PetEnum, PetObj>();
    /// <summary>The pet in each of the three challenge slots; None is an empty slot.</summary>
    public List<PetEnum> PetsUsedInChallenge = new List<PetEnum>();

    private readonly Dictionary<TBlockColor, PetEnum> m_scoreColorMapping = new Dictionary<TBlockColor, PetEnum>();
    /// <summary>The pets playing in the current challenge level, by the colour they charge on.</summary>
    private readonly Dictionary<TBlockColor, PetObj> m_inGamePets = new Dictionary<TBlockColor, PetObj>();
    private readonly System.Random m_random = new System.Random();

    public PetManager()
    {
        Singleton = this;
        LoadPetData();
        LoadUserPets();
    }

    private void LoadPetData()
    {
        foreach (var l in TextTable.Singleton.GetTable("PetData"))
        {
            PetData pet = new PetData();
            pet.id = (PetEnum)Enum.Parse(typeof(PetEnum), l[0]);
            pet.name = l[1];
            pet.weight = l[2].ToInt();
            pet.openStage = l[3].ToInt();
            pet.collectColor = (TBlockColor)Enum.Parse(typeof(TBlockColor), l[4]);
            pet.type = (PetEnum)Enum.Parse(typeof(PetEnum), l[5]);
            pet.canUseInChallenge = l[6].ToInt();
            pet.item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), l[7]);
            pet.needPower = ToIntArray(l[8]);
            pet.levelUpPoint = ToIntArray(l[9]);
            pet.skillValue = ToIntArray(l[10]);
            PetsList.Add(pet);
        }
    }

    private static int[] ToIntArray(string s)
    {
        return s.Split(',').Select(p => p.ToInt()).ToArray();
    }

    /// <summary>Owned pets are saved as "id:level" pairs, the slots as a list of pet ids.</summary>
    private void LoadUserPets()
    {
        MyPets.Clear();
        foreach (var part in DB.GetString("MyPets").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var pair = part.Split(':');
            var data = GetPetData((PetEnum)pair[0].ToInt());
            if (data != null)
            {
                MyPets[data.id] = new PetObj(data, Mathf.Clamp(pair[1].ToInt(), 1, MAX_PET_LEVEL));
            }
        }

        PetsUsedInChallenge.Clear();
        var slots = DB.GetIntArray("PetsUsedInChallenge", 0, CHALLENGE_SLOT_COUNT);
        for (int i = 0; i < slots.Length; i++)
        {
            PetsUsedInChallenge.Add((PetEnum)slots[i]);
        }
    }

    public void Save()
    {
        DB.SetString("MyPets", string.Join(",", MyPets.Values.Select(p => (int)p.petData.id + ":" + p.level).ToArray()));
        DB.SetIntArray("PetsUsedInChallenge", PetsUsedInChallenge.Select(p => (int)p).ToArray());
        DB.Save();
    }

    /// <summary>
    /// The second step of the start, once the save and the login have settled: a slot keeps its
    /// pet only if the pet is owned and the slot is open.
    /// </summary>
    public void InitStage2()
    {
        for (int i = 0; i < PetsUsedInChallenge.Count; i++)
        {
            if (i >= LocalUser.Current.ChallengeTakePetCount || GetPetObj(PetsUsedInChallenge[i]) == null)
            {
                PetsUsedInChallenge[i] = PetEnum.None;
            }
        }
    }

    public PetData GetPetData(PetEnum id)
    {
        return PetsList.Find(p => p.id == id);
    }

    /// <summary>The owned pet, or null when the player does not own it.</summary>
    public PetObj GetPetObj(PetEnum id)
    {
        PetObj pet;
        return MyPets.TryGetValue(id, out pet) ? pet : null;
    }

    #region Pet points

    public bool UsePetPoint(int count)
    {
        if (count < 0 || LocalUser.Current.PetPoint < count)
        {
            return false;
        }
        LocalUser.Current.PetPoint -= count;
        DB.SetInt(DbKeys.PET_POINT, LocalUser.Current.PetPoint);
        DB.Save();
        return true;
    }

    public void AddPetPoint(int count)
    {
        if (count <= 0)
        {
            return;
        }
        LocalUser.Current.PetPoint += count;
        DB.SetInt(DbKeys.PET_POINT, LocalUser.Current.PetPoint);
        DB.Save();
    }

    /// <summary>The share of the price that the points in hand cover, from 0 to 1.</summary>
    public float GetLevelUpRate(int basePoint, int havePoint)
    {
        if (basePoint <= 0)
        {
            return 1f;
        }
        return Mathf.Clamp01(havePoint / (float)basePoint);
    }

    /// <summary>
    /// What a price of basePoint pet points costs the player: the points alone when there are
    /// enough (needGold 0, needPoint basePoint); otherwise every point in hand and coins for the
    /// missing ones.
    /// </summary>
    private void GetPointPrice(int basePoint, out int needGold, out int needPoint)
    {
        int have = LocalUser.Current.PetPoint;
        if (have >= basePoint)
        {
            needGold = 0;
            needPoint = basePoint;
        }
        else
        {
            needPoint = have;
            needGold = (basePoint - have) * GOLD_PER_PET_POINT;
        }
    }

    #endregion

    #region Levels and drawing

    /// <summary>
    /// The price of the pet's next level (of level 1 to 2 for a pet not owned); all 0 at the top
    /// level.
    /// </summary>
    public void GetLevelUpNeed(PetEnum id, out int needGold, out int needPoint, out int basePoint)
    {
        needGold = 0;
        needPoint = 0;
        basePoint = 0;
        var data = GetPetData(id);
        var pet = GetPetObj(id);
        int level = pet == null ? 1 : pet.level;
        if (data == null || level >= MAX_PET_LEVEL)
        {
            return;
        }
        basePoint = data.levelUpPoint[level - 1];
        GetPointPrice(basePoint, out needGold, out needPoint);
    }

    /// <summary>Raises an owned pet one level and pays for it: pet points, and coins for missing ones.</summary>
    public void LevelUp(PetEnum id)
    {
        var pet = GetPetObj(id);
        if (pet == null || pet.level >= MAX_PET_LEVEL)
        {
            return;
        }
        int needGold, needPoint, basePoint;
        GetLevelUpNeed(id, out needGold, out needPoint, out basePoint);
        if (needGold > 0)
        {
            PaymentManager.CoinsEvent = "PetLevelUp";
            if (!PaymentManager.GetInstance().ConsumeCoins(needGold))
            {
                return;
            }
        }
        UsePetPoint(needPoint);
        pet.level++;
        Save();
    }

    /// <summary>The price of drawing a hidden pet, in the form of GetLevelUpNeed.</summary>
    public void GetSpinPetNeed(out int needGold, out int needPoint, out int basePoint)
    {
        basePoint = DRAW_PET_POINT;
        GetPointPrice(basePoint, out needGold, out needPoint);
    }

    /// <summary>
    /// Gives the player one hidden pet not owned yet, drawn by weight, at level 1. The caller has
    /// paid for it.
    /// </summary>
    public PetObj DrawHidenPet()
    {
        var hidden = PetsList.Where(p => p.weight > 0 && GetPetObj(p.id) == null).ToList();
        if (hidden.Count == 0)
        {
            return null;
        }
        int roll = m_random.Next(hidden.Sum(p => p.weight));
        PetData drawn = hidden[hidden.Count - 1];
        foreach (var p in hidden)
        {
            if (roll < p.weight)
            {
                drawn = p;
                break;
            }
            roll -= p.weight;
        }
        return AddPet(drawn);
    }

    /// <summary>The next stage pet that the player has reached and not yet been given, or null.</summary>
    public PetData GetNormalPetToUnlock()
    {
        return PetsList.Where(p => p.weight == 0 && GetPetObj(p.id) == null && p.openStage <= LocalUser.Current.FinishedStageCount)
            .OrderBy(p => p.openStage).FirstOrDefault();
    }

    /// <summary>
    /// Gives the player the next stage pet not owned yet (in the order of their open stages) at
    /// level 1, or null when every stage pet is owned.
    /// </summary>
    public PetObj UnlockNormalPet()
    {
        var data = PetsList.Where(p => p.weight == 0 && GetPetObj(p.id) == null).OrderBy(p => p.openStage).FirstOrDefault();
        return data == null ? null : AddPet(data);
    }

    /// <summary>
    /// When a stage pet is due (its open stage is finished and it is not owned yet), queues
    /// UIUnlockPet to pop up on the map, which gives the pet. True when it was queued.
    /// </summary>
    public bool CheckNormalPetUnlock()
    {
        if (GetNormalPetToUnlock() == null)
        {
            return false;
        }
        GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIUnlockPet>());
        return true;
    }

    private PetObj AddPet(PetData data)
    {
        var pet = new PetObj(data, 1);
        MyPets[data.id] = pet;
        Save();
        return pet;
    }

    /// <summary>Opens one more challenge slot.</summary>
    public void UnlockPetPosition()
    {
        LocalUser.Current.ChallengeTakePetCount = Mathf.Min(LocalUser.Current.ChallengeTakePetCount + 1, CHALLENGE_SLOT_COUNT);
        DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
        DB.Save();
    }

    /// <summary>
    /// The pet's skill at its level (level 1 for a pet not owned) and at the next level (empty at
    /// the top level).
    /// </summary>
    public void GetPetSkillDescription(PetEnum id, out string curSkill, out string nextSkill)
    {
        curSkill = string.Empty;
        nextSkill = string.Empty;
        var data = GetPetData(id);
        if (data == null)
        {
            return;
        }
        var pet = GetPetObj(id);
        int level = pet == null ? 1 : pet.level;
        curSkill = GetSkillText(data, level);
        if (level < MAX_PET_LEVEL)
        {
            nextSkill = GetSkillText(data, level + 1);
        }
    }

    private static string GetSkillText(PetData data, int level)
    {
        return string.Format(Localization.Get("PetSkill" + (int)data.id), data.skillValue[level - 1], data.needPower[level - 1]);
    }

    #endregion

    #region In a level

    /// <summary>A block of this colour scores more for the pet that Initor links to it.</summary>
    public void AddPetScoreColorMapping(TBlockColor color, PetEnum pet)
    {
        m_scoreColorMapping[color] = pet;
    }

    /// <summary>
    /// The score of an eaten block of this colour: the owned pet linked to the colour adds its
    /// skill's share. In a challenge, the pet playing on this colour charges by one, and a full
    /// charge brings its item.
    /// </summary>
    public int AddPetScore(TBlockColor color, int score)
    {
        int result = score;
        PetEnum scorePet;
        if (m_scoreColorMapping.TryGetValue(color, out scorePet))
        {
            var owned = GetPetObj(scorePet);
            if (owned != null)
            {
                result += score * owned.petData.skillValue[owned.level - 1] / 100;
            }
        }

        var pet = GetInGamePetByColor(color);
        if (pet != null && GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge && !pet.waitingToUseItem)
        {
            pet.collectPower++;
            var head = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>();
            head.RefreshPetCollectPorgress(color);
            head.PlayPetPowerCollectAnim(color);
            if (pet.collectPower >= GetNeedPower(pet))
            {
                GameUserItemManager.ItemEvent = "PetSkill";
                GameUserItemManager.Instance.AddItem(GetItemByPet(pet.petData.id), 1);
                head.FlyItemAnim(color);
                // The charge starts again once the item has flown to the item bar.
                Timer.AddDelayFunc(2f, () =>
                {
                    pet.collectPower = 0;
                    pet.waitingToUseItem = false;
                    if (m_inGamePets.ContainsValue(pet))
                    {
                        head.RefreshPetCollectPorgress(color);
                    }
                });
            }
        }
        return result;
    }

    /// <summary>Readies the pets of the challenge slots for a level: empty charges, one pet per colour.</summary>
    public void LoadPetsForGame()
    {
        m_inGamePets.Clear();
        foreach (var id in PetsUsedInChallenge)
        {
            var pet = GetPetObj(id);
            if (pet == null)
            {
                continue;
            }
            pet.collectPower = 0;
            pet.waitingToUseItem = false;
            if (pet.petData.type == PetEnum.Null && pet.petData.collectColor != TBlockColor.None && !m_inGamePets.ContainsKey(pet.petData.collectColor))
            {
                m_inGamePets.Add(pet.petData.collectColor, pet);
            }
        }
    }

    public void UnLoadPetsForGame()
    {
        m_inGamePets.Clear();
    }

    /// <summary>The pet playing on this colour in the current challenge level, or null.</summary>
    public PetObj GetInGamePetByColor(TBlockColor color)
    {
        PetObj pet;
        return m_inGamePets.TryGetValue(color, out pet) ? pet : null;
    }

    public int GetNeedPower(PetObj pet)
    {
        return pet.petData.needPower[pet.level - 1];
    }

    public PurchasedItem GetItemByPet(PetEnum id)
    {
        var data = GetPetData(id);
        return data == null ? PurchasedItem.None : data.item;
    }

    /// <summary>The charge of the pet in a challenge slot, as "collected/needed".</summary>
    public string GetCurrentCollectPowerStr(int slot)
    {
        var pet = GetPetObj(PetsUsedInChallenge[slot]);
        if (pet == null)
        {
            return string.Empty;
        }
        return string.Format("{0}/{1}", Mathf.Min(pet.collectPower, GetNeedPower(pet)), GetNeedPower(pet));
    }

    #endregion
}
