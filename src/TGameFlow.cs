/// <summary>
/// The phase of a level, in the order it runs: the start animation, play (with EffectTime while a
/// special combination plays), then, once the goals are met, the end animation, the eating of the
/// specials left and the turning of the steps left into line bombs, and the end. A flow before
/// EGameState_SugarCrushAnim means the level is still being played.
/// </summary>
public enum TGameFlow
{
    EGameState_StartGameAnim = 0,
    EGameState_Playing,
    EGameState_EffectTime,
    EGameState_SugarCrushAnim,
    EGameState_EndEatingSpecial,
    EGameState_EndStepRewarding,
    EGameState_End,
}
