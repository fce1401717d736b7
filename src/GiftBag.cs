/// <summary>
/// One gift pack of the table Config/GiftBag: what it holds and how it is paid.
/// </summary>
public class GiftBag
{
    public int Id;
    public string Name;
    /// <summary>0 a plain offer, 1 a timed offer (shown in UIGiftTime), 2 limited to BuyCount purchases.</summary>
    public int type;
    /// <summary>The original price shown struck out; for a coin pack (PayType 0) the price in coins.</summary>
    public float Price;
    /// <summary>The price actually paid, in dollars.</summary>
    public float PayPrice;
    /// <summary>The slot of the payment item that sells the pack.</summary>
    public int PayIndex;
    /// <summary>0 paid with coins, otherwise through the store.</summary>
    public int PayType;
    /// <summary>How often the pack can be bought; -1 for no limit.</summary>
    public int BuyCount;
    public bool ShowInStore;
    /// <summary>False while the pack is not on offer in the store.</summary>
    public bool IsOpen;
    public int Order;
    /// <summary>The sprite of the pack's button in the store.</summary>
    public string ImgBg;
    public GameRewards Rewards;
}

namespace Happy.UI
{
}

namespace EventHunterClient
{
}

namespace SolroRix
{
}
