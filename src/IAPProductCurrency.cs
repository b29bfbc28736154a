/// <summary>
/// An amount of one currency or item in an analytics purchase event.
/// </summary>
public class IAPProductCurrency
{
    public string id;
    public string name;
    public int amount;

    public IAPProductCurrency(string id, string name, int amount)
    {
        this.id = id;
        this.name = name;
        this.amount = amount;
    }
}
