/// <summary>
/// Currencies of chests and in-app purchases.
/// </summary>
public enum InGameCurrency
{
    NONE,
    FREE,
    GOLD,
    SILVER_KEYS,
    GOLDEN_KEYS
}
