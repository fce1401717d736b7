/// <summary>
/// One row of the item table (Config/Items): the item's coin price, the stage from which it can be
/// used, its place in the store and whether the bag can use it.
/// </summary>
public class GameItem
{
    public PurchasedItem Item;
    public int Price;
    /// <summary>The item opens once the player is past this stage.</summary>
    public int UnLockStage;
    public bool IsStore;
    /// <summary>The item's position in the store's item tab; 0 keeps it out.</summary>
    public int StoreOrder;
    /// <summary>True when the bag's Use button applies the item (the heart items).</summary>
    public bool UseInBag;
}
