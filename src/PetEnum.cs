/// <summary>
/// The pets. The integer of a pet is its sprite index ("Block" + n, "BlockBig" + n, "BodyImg" + n),
/// so the pets count on from 1 without gaps. None (also named Null) is no pet: an empty challenge
/// slot, or a pet data type with no special skill.
/// </summary>
public enum PetEnum
{
    None = 0,
    Null = None,
    Pet_Goat = 1,
    Pet_Bear = 2,
    Pet_Pirate = 3,
    Pet_Anole1 = 4,
    Pet_Anole2 = 5,
    Pet_Anole3 = 6,
    Pet_Anole4 = 7,
    Pet_Anole5 = 8,
    Pet_Joke = 9,
}
