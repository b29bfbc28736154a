/*
 * Carries a purchase's product id, local price with its currency code, and dollar price, all set
 * by the constructor.
 */
using System;
public class PurchaseInformation 
{
	internal Double price;
	internal String productId;
	internal String currencyCode;
	internal Double dollarPrice;

	public PurchaseInformation(String productId, Double price, String currencyCode, Double dollarPrice)
	{
		this.productId = productId;
		this.price = price;
		this.currencyCode = currencyCode;
		this.dollarPrice = dollarPrice;
	}
}
