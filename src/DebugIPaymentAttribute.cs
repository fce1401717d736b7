using System;

/// <summary>
/// Marks a payment binding's method that does nothing of its own yet (a placeholder of the
/// binding), so a reader of the binding can tell it from a finished one.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class DebugIPaymentAttribute : Attribute
{
}
