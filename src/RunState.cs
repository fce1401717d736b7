/// <summary>
/// The phases of UIPassOthers' run: waiting off screen, running past the rivals, slowing to a stop,
/// and, after a lost stage, running to the fall and lying fallen.
/// </summary>
public enum RunState
{
    Outside,
    Passing,
    End,
    FailedRunning,
    Failed,
}
