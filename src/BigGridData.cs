/// <summary>
/// A big block that covers several cells: its kind (ID 1 or 2, the goal BigGrid1 or BigGrid2), the
/// hits it takes (HP), and the cells it covers as offsets from its anchor cell, the anchor itself
/// being (0, 0).
/// </summary>
public class BigGridData
{
    public int ID = 1;
    public int HP = 1;
    public Position[] PositionArray = new Position[0];
}
