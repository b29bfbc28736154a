using Prime31;

/// <summary>
/// A store purchase as analytics reports it: what was bought, for which real currency, and the
/// reward it gave.
/// </summary>
public class IAPTransaction
{
    public GooglePurchase purchase;
    public IAPProduct product;
    public int reward;
    public string currencycode;

    public IAPTransaction(GooglePurchase purchase, IAPProduct product, int reward)
    {
        this.purchase = purchase;
        this.product = product;
        this.reward = reward;
        currencycode = product.currencyCode;
    }
}
