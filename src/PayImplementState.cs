/// <summary>
/// How far a payment binding got with its start: PaymentManager.Pay starts it again after
/// InitFailue and waits while it is Initing.
/// </summary>
public enum PayImplementState
{
    InitSuccess,
    InitFailue,
    Initing,
}
