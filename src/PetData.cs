using Zeroth.BlockSystem;

/// <summary>
/// One row of the PetData table: what a pet is and what it does at each of its levels.
/// </summary>
public class PetData
{
    public PetEnum id;
    public string name;
    /// <summary>0 for a pet that a stage unlocks (at openStage); above 0 for a hidden pet, the
    /// chance of it being drawn.</summary>
    public int weight;
    public int openStage;
    /// <summary>The block colour the pet charges on in a challenge; None for a pet that does not
    /// charge.</summary>
    public TBlockColor collectColor;
    /// <summary>Null for a pet that charges on its colour, otherwise the pet whose skill it has
    /// (its own id); also the index of its "PetType" text.</summary>
    public PetEnum type;
    /// <summary>1 when the pet can be taken into a challenge.</summary>
    public int canUseInChallenge;
    /// <summary>The item a fully charged pet brings.</summary>
    public PurchasedItem item;
    /// <summary>Blocks of its colour to fill the charge, per level (index level-1).</summary>
    public int[] needPower;
    /// <summary>Pet points to go from level n to n+1 (index n-1).</summary>
    public int[] levelUpPoint;
    /// <summary>The skill's value per level (index level-1), shown as {0} in its skill text.</summary>
    public int[] skillValue;
}
