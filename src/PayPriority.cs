/// <summary>
/// Which payment the PaymentManager prefers: the SDK of the channel.
/// </summary>
public enum PayPriority
{
    SDK,
}
