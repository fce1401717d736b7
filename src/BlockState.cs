/// <summary>
/// The state of a block: resting (Normal), falling (Moving, then MovingEnd once it reaches its
/// cell), being eaten (Eating), or held in a cage (Locked).
/// </summary>
public enum BlockState
{
    Normal = 0,
    Moving,
    MovingEnd,
    Eating,
    Locked,
}
