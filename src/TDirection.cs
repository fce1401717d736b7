/// <summary>
/// A direction on the board, y growing downward. The four straight directions come first and in
/// this order: the board walks Up..Left for one direction per axis, Up..Right for all four, and
/// casts 0..3 to them.
/// </summary>
public enum TDirection
{
    EDir_Up = 0,
    EDir_Left = 1,
    EDir_Down = 2,
    EDir_Right = 3,
    EDir_UpRight = 4,
    EDir_DownRight = 5,
    EDir_LeftDown = 6,
    EDir_LeftUp = 7,
}
