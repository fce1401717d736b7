/// <summary>
/// The items a player can own. A name is also the item's sprite name and the key of its texts
/// ("Intro_" + name); the value is the item's row in CapsConfig.GameItems and the number in its
/// "ItemName" + value text.
/// </summary>
public enum PurchasedItem
{
    None = 0,
    ItemInGame_Resort,
    ItemInGame_Hammer,
    ItemInGame_ChocoStoper,
    ItemInGame_TimeStoper,
    ItemInGame_Exchange,
    ItemInGame_Rainbow,
    ItemPreGame_PlusStep,
    ItemPreGame_AddBomb,
    ItemPreGame_AddEatColor,
    ItemPreGame_UnlockLevel,
    ItemAfterGame_PlusStep,
    ItemAfterGame_PlusBombTime,
    ItemAfterGame_PlusBombTimeAndStep,
    Item_Challenge,
    Item_GetPet,
    Item_OpenRiddle,
    Item_PetPosition1,
    Item_PetPosition2,
    Item_InfiniteHeart,
    Item_Hearts,
    Item_AddOneHeart,
}
