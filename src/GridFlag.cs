using System;

/// <summary>
/// The bits of a cell in StageData.GridData. A cell with no bit set (0) is not part of the board;
/// Normal marks a plain cell. The stone layers are Stone (one hit left) to Stone6 (six hits left);
/// StoneUp, StoneDown, StoneLeft and StoneRight each name every stone layer, so a test with any of
/// them tells whether a cell holds a stone. Cage (bit 64) locks the block in the cell.
/// </summary>
[Flags]
public enum GridFlag
{
    Normal = 1,
    Jelly = 2,
    JellyDouble = 4,
    GenerateCap = 8,
    NotGenerateCap = 16,
    FruitExit = 32,
    Cage = 64,
    Flower = 128,
    Stone = 256,
    Stone2 = 512,
    Stone3 = 1024,
    Stone4 = 2048,
    Stone5 = 4096,
    Stone6 = 8192,
    StoneUp = Stone | Stone2 | Stone3 | Stone4 | Stone5 | Stone6,
    StoneDown = StoneUp,
    StoneLeft = StoneUp,
    StoneRight = StoneUp,
    BigBlock = 16384,
    Chocolate = 65536,
    ChocolateMachine = 1 << 19,
    JetBottle = 1 << 28,
}
