/// <summary>
/// The slots of the purchase catalogue (Initor.InitPayment): 0 the starter pack, 1 to 6 the coin
/// packs, 7 to 15 the bundles. A slot keeps its meaning in every channel and skin.
/// </summary>
public enum PayIndex
{
    StarterPackage = 0,
    CoinPackage1 = 1,
    CoinPackage2 = 2,
    CoinPackage3 = 3,
    CoinPackage4 = 4,
    CoinPackage5 = 5,
    CoinPackage6 = 6,
    SuperValuable = 7,
    EconomyPack = 8,
    HeartPack = 9,
    LevelPack = 10,
    MegaValuable = 11,
    MegaNeed = 12,
    MegaFans = 13,
    MegaLuxury = 14,
    StepPack = 15,
}
