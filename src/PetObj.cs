/// <summary>
/// A pet the player owns: its data, its level (1 to 5) and, while it is in a challenge level, its
/// charge.
/// </summary>
public class PetObj
{
    public PetData petData;
    public int level;
    /// <summary>Blocks of its colour collected since the last item it brought.</summary>
    public int collectPower;
    /// <summary>True from the moment the full charge brings an item until the charge starts again.</summary>
    public bool waitingToUseItem;

    public PetObj(PetData data, int petLevel)
    {
        petData = data;
        level = petLevel;
    }
}
