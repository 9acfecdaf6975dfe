/*
 * Holds one lazily built list of seven products: six gem packs made from the parallel GEM_AMOUNTS
 * and GEM_PRICES arrays, plus the full version, each with a fixed dollar price. BuyProductID hands
 * a product to the store call. That call's callback records a bought full version in
 * purchasedFullVersions and reports through didPurchase to purchaseCB. RestorePurchases replays
 * only the ids recorded that way.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

// In-app purchases: the gem packs and the full version, bought through the store.
// A purchase reports its product to purchaseCB only when the store says it was paid, else null.
public class IAPManager
{
	public delegate void InitCallback(bool result);
	public delegate void PurchaseCallback(IAPProduct product);	// null: the purchase failed

	public const string PRODUCT_ID_PREFIX = "me.nordetro.monstershop.";
	public const string GEM_PRODUCT_PREFIX = PRODUCT_ID_PREFIX + "add_gem_";
	public const string FULL_VERSION_PRODUCT_ID = PRODUCT_ID_PREFIX + "full_version";

	/// <summary>
	/// Parallel to GEM_PRICES: entry i becomes product add_gem_(i+1), so both arrays must keep the
	/// same length and order. For example, i = 0 gives 30 gems at 0.99.
	/// </summary>
	static readonly int[] GEM_AMOUNTS = { 30, 200, 450, 1000, 2700, 6000 };
	static readonly float[] GEM_PRICES = { 0.99f, 4.99f, 9.99f, 19.99f, 49.99f, 99.99f };
	const int FULL_VERSION_GEMS = 300;
	const float FULL_VERSION_PRICE = 4.99f;
	const string CURRENCY = "$";

	static IAPManager _instance;

	public InitCallback initCB;
	public PurchaseCallback purchaseCB;

	List<IAPProduct> products = new List<IAPProduct>();
	List<string> purchasedFullVersions = new List<string>();	// bought in this run, for a restore

	public static IAPManager instance {
		get { return getInstnace(); }
	}

	public static IAPManager getInstnace()
	{
		if (_instance == null) {
			_instance = new IAPManager();
			_instance.initProducts();
		}
		return _instance;
	}

	public static bool isGemProduct(string productId)
	{
		return getGemProductIndex(productId) > 0;
	}

	public static bool isFullVersionProduct(string productId)
	{
		return productId == FULL_VERSION_PRODUCT_ID;
	}

	// 1.. for add_gem_1.., else -1
	public static int getGemProductIndex(string productId)
	{
		int index;
		// Only a positive int after the prefix counts: add_gem_3 gives 3, while add_gem_0 and
		// add_gem_x give -1. A null id is rejected before StartsWith runs.
		if (productId != null && productId.StartsWith(GEM_PRODUCT_PREFIX) && int.TryParse(productId.Substring(GEM_PRODUCT_PREFIX.Length), out index) && index > 0) {
			return index;
		}
		return -1;
	}

	void initProducts()
	{
		for (int i = 0; i < GEM_AMOUNTS.Length; i++) {
			int index = i + 1;
			products.Add(createProduct(GEM_PRODUCT_PREFIX + index, "S_IAP_PRODUCT_GEM_" + index, GEM_AMOUNTS[i], GEM_PRICES[i]));
		}
		products.Add(createProduct(FULL_VERSION_PRODUCT_ID, "S_IAP_PRODUCT_FULL_VERSION", FULL_VERSION_GEMS, FULL_VERSION_PRICE));
	}

	IAPProduct createProduct(string id, string titleKey, int amount, float price)
	{
		IAPProduct p = IAPProduct.getInstance(id);
		p.title = MyUtils.getString(titleKey);
		p.amount = amount;
		p.price = price;
		// The invariant culture keeps the dot separator, so 4.99f always shows as 4.99 whatever
		// the device locale.
		p.priceStr = price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
		p.currency = CURRENCY;
		return p;
	}

	public List<IAPProduct> getProducts()
	{
		return products;
	}

	IAPProduct getProduct(string productId)
	{
		foreach (IAPProduct p in products) {
			if (p.id == productId) {
				return p;
			}
		}
		return null;
	}

	// the store is ready as soon as the products are known
	public void checkPaymentCondition()
	{
		if (initCB != null) {
			// For the instance from getInstnace the list holds seven products, so this reports
			// true. Nothing is reported while initCB is unset.
			initCB(products.Count > 0);
		}
	}

	public void BuyProductID(string productId)
	{
		IAPProduct product = getProduct(productId);
		// An unknown id fails at once, through the same callback a store failure uses.
		if (product == null) {
			MyUtils.logWarning("unknown product: " + productId);
			didPurchase(null);
			return;
		}
		StandInStore.Purchase(productId, (bool success, string error) => {
			if (success) {
				// The Contains check keeps a repeated full-version purchase from being listed
				// twice, so a restore reports it once.
				if (isFullVersionProduct(productId) && !purchasedFullVersions.Contains(productId)) {
					purchasedFullVersions.Add(productId);
				}
				didPurchase(product);
			} else {
				MyUtils.log("purchase of " + productId + " failed: " + error);
				didPurchase(null);
			}
		});
	}

	// reports again the full version bought before; nothing to restore is a failure
	public void RestorePurchases()
	{
		// With nothing recorded, the listener gets a single null, the same signal as a failed
		// purchase. Otherwise it gets one call per recorded id.
		if (purchasedFullVersions.Count == 0) {
			didPurchase(null);
			return;
		}
		foreach (string id in purchasedFullVersions) {
			didPurchase(getProduct(id));
		}
	}

	void didPurchase(IAPProduct product)
	{
		if (purchaseCB != null) {
			purchaseCB(product);
		}
	}
}
