/// <summary>
/// Store a receipt comes from; sent as an int in the receipt JSON.
/// </summary>
public enum BillingStore
{
    NONE,
    GOOGLE
}
