/// <summary>
/// How a level ended: None while it is played, Success when its goals were met, or the reason it
/// was lost (no steps left, a time bomb went off, both, no move left that a shuffle could make, or
/// too low a score on a stage without collect goals).
/// </summary>
public enum TGameFailReason
{
    None = 0,
    Success,
    StepLimit,
    TimeBombIsBombed,
    StepLimitAndTimeBombIsBombed,
    CanNotRestore,
    ScoreNotEnough,
}
