/// <summary>
/// Facts about specials and goals that the board and the windows share: which specials a
/// generator may drop and in what order, which count as bombs, the goal colour of a special, the
/// effect, sound and animation of an eaten special, and the icon of a goal.
/// </summary>
public static class GameUitil
{
    /// <summary>
    /// The specials a generator cell may drop, first the one it tries first. Nuts drop by their own
    /// rule and are not in the list.
    /// </summary>
    public static readonly TSpecialBlock[] SpecialDropPrioritylevel = new TSpecialBlock[]
    {
        TSpecialBlock.TimeBomb,
        TSpecialBlock.ColorBubble,
        TSpecialBlock.RandomBox,
        TSpecialBlock.RandomItemBox,
        TSpecialBlock.Bee,
        TSpecialBlock.WenXiang,
        TSpecialBlock.Syrup,
        TSpecialBlock.Virus,
        TSpecialBlock.FissionVirus,
        TSpecialBlock.SuperVirus,
        TSpecialBlock.EatLineDir0,
        TSpecialBlock.EatLineDir1,
        TSpecialBlock.XBomb,
        TSpecialBlock.Bomb,
        TSpecialBlock.Rainbow,
        TSpecialBlock.FlyBomb,
    };

    /// <summary>True for the specials a match makes, the rainbow included: two of them swapped make a combination.</summary>
    public static bool IsBomb(TSpecialBlock sp)
    {
        switch (sp)
        {
            case TSpecialBlock.Rainbow:
            case TSpecialBlock.EatLineDir0:
            case TSpecialBlock.EatLineDir1:
            case TSpecialBlock.XBomb:
            case TSpecialBlock.Bomb:
            case TSpecialBlock.FlyBomb:
                return true;
            default:
                return false;
        }
    }

    /// <summary>The goal a special counts toward when it is destroyed, or Null when it is no goal of its own.</summary>
    public static TBlockColor GetBlockColor(TSpecialBlock sp)
    {
        switch (sp)
        {
            case TSpecialBlock.Virus:
            case TSpecialBlock.FissionVirus:
            case TSpecialBlock.SuperVirus:
                return TBlockColor.Virus;
            case TSpecialBlock.Bee:
                return TBlockColor.Bee;
            case TSpecialBlock.Syrup:
                return TBlockColor.Syrup;
            default:
                return TBlockColor.Null;
        }
    }

    public static string GetEatEffectStr(TSpecialBlock sp)
    {
        switch (sp)
        {
            case TSpecialBlock.WenXiang:
                return "WenXiangEffect";
            case TSpecialBlock.Bee:
                return "BeeEffect";
            case TSpecialBlock.Syrup:
                return "SyrupEffect";
            case TSpecialBlock.Virus:
            case TSpecialBlock.FissionVirus:
            case TSpecialBlock.SuperVirus:
                return "VirusEffect";
            default:
                return "EatEffect";
        }
    }

    public static string GetEatAudioStr(TSpecialBlock sp)
    {
        switch (sp)
        {
            case TSpecialBlock.WenXiang:
                return "EatHex";
            case TSpecialBlock.Bee:
                return "EatBee";
            case TSpecialBlock.Syrup:
                return "EatCream";
            case TSpecialBlock.Virus:
            case TSpecialBlock.FissionVirus:
            case TSpecialBlock.SuperVirus:
                return "EatVirus";
            case TSpecialBlock.RandomBox:
            case TSpecialBlock.RandomItemBox:
                return "OpenBox";
            default:
                return "Eat";
        }
    }

    public static string GetEatAnimStr(TSpecialBlock sp)
    {
        switch (sp)
        {
            case TSpecialBlock.WenXiang:
                return "WenXiangHit";
            case TSpecialBlock.Virus:
            case TSpecialBlock.FissionVirus:
            case TSpecialBlock.SuperVirus:
                return "VirusHit";
            default:
                return "Eat";
        }
    }

    /// <summary>
    /// The sprite of a goal's icon: "Block" and the colour's number for a block colour, otherwise
    /// the goal's name; gray gives the icon of a goal already met.
    /// </summary>
    public static string CollectColorToIcon(TBlockColor color, bool gray)
    {
        string icon;
        if (color >= TBlockColor.Red && color <= TBlockColor.Purple)
        {
            icon = "Block" + (int)color;
        }
        else
        {
            icon = color.ToString();
        }
        return gray ? icon + "_Gray" : icon;
    }
}
