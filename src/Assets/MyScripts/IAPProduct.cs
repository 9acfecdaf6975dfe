/*
 * Holds the store data for one in-app product, keyed by its id. Questions about the product's kind
 * go to IAPManager with that id. getBeautifulPriceString builds the display price by trimming a
 * zero fraction and adding the currency prefix unless the currency is GOLD.
 */
using System;
using UnityEngine;

public class IAPProduct {

	public static string GOLD_CURRENCY = "GOLD";

	public string id;
	public string title;
	public string currency;
	public float price;
	public string priceStr;
	public int amount;

	public IAPProduct() {
	}

	public static IAPProduct getInstance(string aID) {
		IAPProduct a = new IAPProduct();
		a.id = aID;
		return a;
	}

	public override string ToString() {
		return "[IAPProduct: " + this.id + "] " + "title: " + this.title + ", currency: " + this.currency + ", price: " + this.price + ", priceStr: " + this.priceStr + ", amount: " + this.amount;
	}

	public bool isGemProduct() {
		return IAPManager.isGemProduct(this.id);
	}

	public bool isFullVersionProduct() {
		return IAPManager.isFullVersionProduct(this.id);
	}

	public int getGemProductIndex() {
	  return IAPManager.getGemProductIndex(this.id);
	}

	public string getBeautifulPriceString() {
		string result = null;
		if (this.priceStr != null) {
			// For example, "1,200.00" becomes "1,200", and "4.99" is left as it is.
			if (this.priceStr.EndsWith(".000")) {
				result = this.priceStr.Substring(0, this.priceStr.Length - 4);
			} else if (this.priceStr.EndsWith(".00")) {
				result = this.priceStr.Substring(0, this.priceStr.Length - 3);
			} else if (this.priceStr.EndsWith(".0")) {
				result = this.priceStr.Substring(0, this.priceStr.Length - 2);
			} else {
				result = this.priceStr;
			}
		}

		// If priceStr is null and the currency is not GOLD, the result is the currency alone,
		// because concatenating null adds nothing.
		if (this.currency != null && this.currency != GOLD_CURRENCY) {
			result = this.currency + result;
		}
		return result;
	}
}
