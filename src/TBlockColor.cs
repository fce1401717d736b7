/// <summary>
/// A block's colour and the kinds of goal a stage collects. Red to Purple (1 to 6) are the block
/// colours a stage draws from; Cyan and Clean are the colours of the two kinds of nut (any colour
/// from 7 up lands as a nut). Then come the goal kinds; BigGrid1 and BigGrid2 are 13 plus the big
/// grid's ID, Flower1 to Flower6 are a block colour plus 35. Colours above Dynamic_1 never match,
/// which includes None, the colour of no block. Null stands for "no colour" in a special's goal
/// colour, and for "every colour" in a rainbow on rainbow.
/// </summary>
public enum TBlockColor
{
    Null = 0,
    Red = 1,
    Orange = 2,
    Yellow = 3,
    Green = 4,
    Blue = 5,
    Purple = 6,
    Cyan = 7,
    Clean = 8,
    Jelly = 9,
    Stone = 10,
    Flower = 11,
    SelfGrowBlock = 12,
    Virus = 13,
    BigGrid1 = 14,
    BigGrid2 = 15,
    Bee = 16,
    Syrup = 17,
    ColorBomb_ColorBomb = 18,
    Bomb_Bomb = 19,
    Flower1 = 36,
    Flower2 = 37,
    Flower3 = 38,
    Flower4 = 39,
    Flower5 = 40,
    Flower6 = 41,
    Dynamic_1 = 50,
    None = 51,
}

// Initor, PetData and PetManager import this namespace; TBlockColor is in the global namespace
// like the board that uses it.
namespace Zeroth.BlockSystem
{
}
