/// <summary>
/// The kind of a board: the real board with visible GameBlocks, or a logic-only copy of plain
/// LogicBlocks that the hint search plays on.
/// </summary>
public enum BlockAreaType
{
    GameBlock = 0,
    LogicOnly = 1,
}
