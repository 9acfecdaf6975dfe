using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
#if !UNITY_STEAM
using UnityEngine.Purchasing;
#endif

public class IAPDialog : MyDialog
{
	// UI
	public Button btnRestorePurchase;
	
	// Data
	IAPProduct selectedProduct;
	GameObject selectedBlock;
	bool bDidClickProduct;
	bool bDidClickRestorePurchase;
	List<IAPProduct> products;
	int[] AMOUNT_ARRAY = new int[] { 30, 200, 450, 1000, 2700, 6000 };

	public IAPDialog()
	{
		
	}
	
	protected override void Awake()
	{
		base.Awake ();
		
		templateBlock.SetActive (false);

		// Status.
		btnRestorePurchase.gameObject.SetActive(false);
	}
	
	protected override void Start ()
	{
		base.Start ();

		// Title.
		string title = MyUtils.getString ("S_IAP_DLG_TITLE");
		MyUtils.changeText(lblTitle, title);
	}

	List<IAPProduct> createProductsForPC()
	{
		List<IAPProduct> list = new List<IAPProduct> ();

		for (int i = 0; i < AMOUNT_ARRAY.Length; i++)
		{
			int index = i + 1;
			IAPProduct product = IAPProduct.getInstance("me.nordetro.monstershop.add_gem_" + index);
			product.title = MyUtils.getString("S_IAP_PRODUCT_GEM_"+index);
			product.amount = AMOUNT_ARRAY[i];
			product.price = product.amount * 400;
			product.priceStr = product.price.ToString();
			product.currency = IAPProduct.GOLD_CURRENCY;

			list.Add(product);
		}

		return list;
	}

	public IAPProduct getProductById(string id)
	{
		foreach (IAPProduct p in products) {
			if (p.id == id) {
				return p;
			}
		}

		return null;
	}
	
	public override bool show(MyDialog.AnimationMode mode = MyDialog.AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show (mode, bPlaySoundEffect)) {

			// Clear all children inside the panel.
			MyUtils.removeAllChildren (displayPanel);

			products = GameManager.isPlatformSteam() ? createProductsForPC() : IAPManager.instance.getProducts();

			// Initialize products.
			float newHeight = this.initProducts(products);

			if (products == null || products.Count == 0) {
				scene.showLoadingAnim(1.0f);
			}

			// Resize the panel height
			this.setContentHeight(newHeight);

			// Move to top.
			displayPanel.transform.localPosition = new Vector2(0, 0);

			return true;
		}
		
		return false;
	}

	public override bool hide (MyDialog.AnimationMode mode = MyDialog.AnimationMode.Unknown, bool bPlaySoundEffect = true)
	{
		scene.hideLoadingAnim ();

		return base.hide (mode, bPlaySoundEffect);
	}

	public float initProducts(List<IAPProduct> products)
	{
		float displayHeight = 0;
		float padding = 10;
		int rowCnt = 0;

		Vector2 blockSize = templateBlock.GetSize ();

		if (products != null) {
			foreach (IAPProduct product in products) {

				if (product.isFullVersionProduct() && GameManager.isFullVersion()) {
					continue;
				}

				float blockWidth = (blockSize.x + padding);
				float x = (rowCnt % 2 == 0) ? 0 : blockWidth;
				float y = - (rowCnt / 2) * (blockSize.y + padding);
				
				GameObject block = GameObject.Instantiate(templateBlock) as GameObject;
				block.transform.SetParent(displayPanel.transform);
				block.transform.localScale = new Vector2 (1, 1);
				block.transform.localPosition = new Vector2 (x, y);
				block.SetActive (true);
				
				MyCustValue custVal = block.GetComponent<MyCustValue> ();
				custVal.num1 = rowCnt;
				custVal.str1 = product.id;

				string spriteName = null;
				if (product.isGemProduct()) {
					int index = product.getGemProductIndex();
					block.name = "Product Gem " + index;
					spriteName = "iap_product_gem_" + index;
				} else if (product.isFullVersionProduct()) {
					block.name = "Product Full Version";
					spriteName = "iap_product_full_version";
				}

				// Image
				GameObject imgObj = block.transform.Find ("Image").gameObject;
				Sprite sprite = MyUtils.getSpriteFromSheet(spriteName);
				MyUtils.changeSprite(imgObj, sprite);

				// Title
				GameObject titleObj = block.transform.Find ("Title").gameObject;
				MyUtils.changeText(titleObj, product.title);

				// Price
				GameObject priceObj = block.transform.Find ("Price").gameObject;
				string priceStr = product.getBeautifulPriceString();
				MyUtils.changeText(priceObj, priceStr);

				// Gold sign
				if (product.currency == IAPProduct.GOLD_CURRENCY) {
					sprite = MyUtils.getSpriteFromSheet("icon_gold");
					GameObject goldIconObj = MyUtils.createImageGameObject(sprite);
					goldIconObj.transform.SetParent(block.transform);
					
					float size = 32;
					goldIconObj.SetSize(new Vector2(size, size));
					
					RectTransform rectTrans = goldIconObj.GetComponent<RectTransform>();
					rectTrans.pivot = new Vector2(0, 1);
					
					float halfSize = size / 2;
					Vector3 pos = priceObj.transform.localPosition;
					pos.x += halfSize;
					priceObj.transform.localPosition = pos;
					Vector2 boundary = MyUtils.getBoundarySize(priceObj);
					float priceWidth = MyUtils.getActualWidth(priceObj);
					pos.x += boundary.x / 2 - priceWidth / 2 - size;
					pos.y -= 2;
					goldIconObj.transform.localPosition = pos;
				}
				
				// Amount
				GameObject numObj = block.transform.Find ("Number").gameObject;
				MyUtils.changeText(numObj, product.amount.ToString ());

				if (product.isFullVersionProduct()) {
					numObj.gameObject.SetActive(false);

					imgObj.SetSize(new Vector2(160, 160));
					var pos = imgObj.transform.localPosition;
					pos.y += 15;
					imgObj.transform.localPosition = pos;
				}

				displayHeight = -y + blockSize.y;
				rowCnt++;
			}
		}

		return displayHeight;
	}

	public override void doClickBlock()
	{
		base.doClickBlock ();

		GameObject selectedGO = MyUtils.getSelectedGUI();
		if (selectedGO != null) {

			selectedBlock = selectedGO;

			MyCustValue custVal = selectedGO.GetComponent<MyCustValue> ();
			string productId = custVal.str1;

			this.selectedProduct = this.getProductById(productId);
			if (this.selectedProduct != null) {
				string title = null;
				if (selectedProduct.isFullVersionProduct())
				{
					title = MyUtils.getString("S_CONFIRM_PURCHASE_PRODUCT_FULL_VERSION", selectedProduct.title, selectedProduct.amount);
				}
				else if (selectedProduct.isGemProduct())
				{
					string key = GameManager.isPlatformSteam() ? "S_CONFIRM_PURCHASE_PRODUCT" : "S_CONFIRM_PURCHASE_PRODUCT_GEM";
					title = MyUtils.getString(key, selectedProduct.title, selectedProduct.amount);
				}
				scene.confirm(title, confirmedPurchase, cancelPurchase);

				bDidClickProduct = true;
			} else {
				MyUtils.logWarning ("cannot find the selected product");
			}
		} else {
			MyUtils.logWarning("there is no selected game object");
		}
	}

	void confirmedPurchase()
	{
		if (selectedProduct != null)
		{
			if (GameManager.isPlatformSteam())
			{
				int cost = (int)selectedProduct.price;

				// Check money
				if (GameData.instance.decreaseMoney(cost, false))
				{
					// Immediately update player panel
					scene.showPlayerInfo(true);

					didPurchaseProduct(selectedProduct);

				}
				else
				{
					scene.alert("S_ALERT_MONEY_IS_NOT_ENOUGH");
					SoundManager.playError();
				}
			}
			else
			{
				IAPManager.instance.BuyProductID (selectedProduct.id);
			}

			// Clear out selected product.
			selectedProduct = null;
		} else {
			MyUtils.logWarning ("there is no selected product.");
		}
	}

	void cancelPurchase()
	{
		bDidClickProduct = false;
	}

	public void didInitProducts(bool result)
	{
		if (result && this.isVisible ()) {
			this.show(MyDialog.AnimationMode.Immediately);
		}

		scene.hideLoadingAnim ();
	}

	public void didPurchaseProduct(IAPProduct product)
	{
		MyUtils.log(">>>>>>>>>>>>>>>>>>>>>>>>> did purcahse product: " + product);

		MyUtils.delayProcess(0.1f, () => {

			scene.hideLoadingAnim();

			// Full version product
			if (product != null) {
				if (product.isFullVersionProduct()) {
					if (!GameManager.isFullVersion()) {

						GameManager.upgradeFullVersion();
						GameData.instance.increaseGem(product.amount);

						if (!GameManager.isPlatformSteam()) {
							IAPTransaction transaction = PersistentData.instance.saveTransaction(product);
							if (transaction != null) {
								// Upload transaction record
								String userId = UserPref.getUserId ();
								string token = UserPref.getToken ();
								Singleton<ConnManager>.Instance.createTransactionRecord(userId, token, transaction, null);
							}
							GameData.save ();
							PersistentData.save ();

							Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
						}

						SoundManager.play("promotion");
						
						// Update market scene.
						MarketScene.instance.playFireworks(4);

						// Close dialog.
						this.hide();

						// Alert message
						MyUtils.delayProcess(MyDialog.ANIM_DURATION_SLIDE, () => {
							scene.alert("S_ALERT_PURCHASE_FULL_VERSION_PRODUCT_SUCCESSFULLY");
						});

						// Play buy gem animation.
						playBuyGemsAnimation (product);
					} else {
						this.logWarning("it's already full version.");

						if (bDidClickRestorePurchase)
						{
							bDidClickRestorePurchase = false;
							scene.alert("S_ALERT_RESTORE_PURCHASE_SUCCESS");
						}
					}
				}
				// Gem product
				else if (product.isGemProduct()) {
					GameData.instance.increaseGem (product.amount);

					// For Steam, bypass gem synchronization and saving operations.
					if (!GameManager.isPlatformSteam()) {
						//--------------------
						// Save gem.
						//--------------------

						// Save transaction.
						IAPTransaction transaction = PersistentData.instance.saveTransaction(product);
						if (transaction != null) {
							// Upload transaction record
							String userId = UserPref.getUserId ();
							string token = UserPref.getToken ();
							Singleton<ConnManager>.Instance.createTransactionRecord(userId, token, transaction, null);
						}
						GameData.save ();
						PersistentData.save ();

						Singleton<GameManager>.Instance.getCurrScene().showSavingMask(true);
					}

					// Play sound
					SoundManager.play("buy");

					// Alert for other platform
					if (!GameManager.isPlatformSteam())
					{
						string desc = MyUtils.getString("S_ALERT_PURCHASE_GEM_PRODUCT_SUCCESSFULLY", new object[] { product.amount });
						scene.alert(desc);
					}

					// Play buy gem animation.
					playBuyGemsAnimation (product);
				}
			} else {
				if (bDidClickProduct || bDidClickRestorePurchase) {

					SoundManager.play("error");

					string platform = null;
					if (MyUtils.isAndroid()) {
						platform = "Android";
					} else if (MyUtils.isIOS()) {
						platform = "iOS";
					} else {
						platform = "Simulator";
					}

					string key = bDidClickRestorePurchase ? "S_ALERT_RESTORE_PURCHASE_FAILED" : "S_ALERT_PURCHASE_GEM_PRODUCT_FAILED";
					string desc = MyUtils.getString(key, new object[] { platform });
					scene.alert (desc);

					bDidClickProduct = false;
					bDidClickRestorePurchase = false;
				}
			}
		});
	}

	void playBuyGemsAnimation(IAPProduct product)
	{
		int amount = product.amount;
		int cnt = (int)Mathf.Pow (amount / 30, 0.7f);

		MyUtils.log ("amount: " + product.amount + ", count: " + cnt);

		if (cnt > 0) {
			scene.playFlyingGemAnimation (cnt);
		}
	}

	public void doRestorePurchase()
	{
		if (GameData.instance != null && !GameData.instance.bNewGame)
		{
			scene.confirm("S_CONFIRM_RESTORE_PURCHASE", confirmedRestorePurchase);
		}
		else
		{
			scene.alert("S_ALERT_RESTORE_PURCHASE_ERROR");
		}
	}

	void confirmedRestorePurchase()
	{
		bDidClickRestorePurchase = true;
		this.hide ();

		scene.showLoadingAnim (1.0f);
		scene.showMask ();

		MyUtils.delayProcess (MyDialog.ANIM_DURATION_SLIDE, () => {
			IAPManager.getInstnace().RestorePurchases();
		});

		// Hide loading after 3 seconds.
		scene.autoHideLoading (3.0f);
	}
}
