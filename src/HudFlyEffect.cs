/// <summary>
/// The HUD counters that rewards fly to.
/// </summary>
public enum HudFlyEffect
{
    Heart,
    Gold,
    PetPoint,
}
