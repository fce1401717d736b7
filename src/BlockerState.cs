/// <summary>
/// The state of a blocker on the map: not reached yet, reached and waiting to be passed, or passed.
/// </summary>
public enum BlockerState
{
    Locked,
    Available,
    Passed,
}
