using Prime31;

/// <summary>
/// A store purchase as analytics reports it: the real currency it was paid in.
/// </summary>
public class IAPTransaction
{
    public string currencycode;

    public IAPTransaction(GooglePurchase purchase, IAPProduct product, int reward)
    {
        currencycode = product.currencyCode;
    }
}
