/// <summary>What hit a block or a cell during the current move.</summary>
public enum HitType
{
    None = 0,
    Match,
    Bomb,
    LineBomb,
    Rainbow,
    FlyBomb,
}
