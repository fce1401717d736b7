/// <summary>
/// The kind of first-time guidance of a stage: none, steps pointed out one by one (UIFTUE), or a
/// new feature shown on one page (UIFTUENew).
/// </summary>
public enum FTUEFlow
{
    FTUEFlow_None,
    FTUEFlow_Step,
    FTUEFlow_NewFeature,
}
