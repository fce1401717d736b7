/// <summary>
/// What a block is besides its colour: a plain block (Normal), a special made by a match
/// (Rainbow, the two line bombs, XBomb, Bomb, FlyBomb), or an obstacle or goal piece.
/// EatLineDir1 must follow EatLineDir0.
/// </summary>
public enum TSpecialBlock
{
    Normal = 0,
    ColorBubble,
    TimeBomb,
    Nut,
    RandomBox,
    RandomItemBox,
    Bee,
    WenXiang,
    Syrup,
    Rainbow,
    EatLineDir0,
    EatLineDir1,
    XBomb,
    Bomb,
    FlyBomb,
    Virus,
    FissionVirus,
    SuperVirus,
}
