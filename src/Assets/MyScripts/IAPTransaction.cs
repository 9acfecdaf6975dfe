/*
 * Records one purchase of an IAPProduct so it can be stored as JSON. getInstance copies the
 * product's fields and stamps the record with the platform, the user, a new unique id and the
 * current time. It returns null if no product is given. toJSON and parseJSON must use the same
 * keys, and the product name travels under "title".
 */
using System;
using System.Collections.Generic;
using LitJson;

public class IAPTransaction : MyJsonObject {

	public Const.Platform platform;
	public string guid;
	public string userId;
	public string productId;
	public string productName;
	public string currency;
	public float price;
	public string priceStr;
	public int amount;
	public DateTime createdTime;

	public IAPTransaction() {
	}

	public static IAPTransaction getInstance(IAPProduct aProduct, Const.Platform platform) {
		if (aProduct != null) {
			IAPTransaction a = new IAPTransaction();
			a.platform = platform;
			// The Guid "N" format is 32 hex digits with no hyphens, so the id is trans_ followed
			// by those digits.
			a.guid = "trans_" + Guid.NewGuid().ToString("N");
			a.userId = UserPref.getUserId();
			a.productId = aProduct.id;
			a.productName = aProduct.title;
			a.currency = aProduct.currency;
			a.price = aProduct.price;
			a.priceStr = aProduct.priceStr;
			a.amount = aProduct.amount;
			a.createdTime = MyUtils.getNowDate();
			// A missing user id becomes an empty string, so userId always holds text.
			if (a.userId == null) {
				a.userId = string.Empty;
			}
			return a;
		} else {
			return null;
		}
	}

	public override string ToString() {
		return "[IAPTransaction: " + this.guid + "] " + "productId: " + this.productId + ", productName: " + this.productName + ", currency: " + this.currency + ", price: " + this.price + ", priceStr: " + this.priceStr + ", amount: " + this.amount;
	}

	/*===================================================
	 * serialize
	 *===================================================*/
	public override JsonData toJSON() {
		JsonData resultJson = new JsonData();
		resultJson["platform"] = new JsonData((int)this.platform);
		resultJson["guid"] = new JsonData(this.guid);
		resultJson["userId"] = new JsonData(this.userId);
		resultJson["productId"] = new JsonData(this.productId);
		resultJson["title"] = new JsonData(this.productName);
		resultJson["currency"] = new JsonData(this.currency);
		resultJson["price"] = new JsonData((double)this.price);
		resultJson["priceStr"] = new JsonData(this.priceStr);
		resultJson["amount"] = new JsonData(this.amount);
		// The time is written through MyUtils.getTimestamp, and parseJSON reads it back with the
		// pattern yyyy-MM-dd HH:mm:ss, so the two formats must agree.
		resultJson["createdTime"] = new JsonData(MyUtils.getTimestamp(this.createdTime));
		return resultJson;
	}

	public override bool parseJSON(JsonData data) {

		try {
			// The dictionary indexer throws on a missing key, which lands in the catch. Fields
			// already assigned keep their new values.
			IDictionary<string, JsonData> jObject = data.AsObject;
			this.platform = (Const.Platform) jObject["platform"].AsInt;
			this.guid = jObject["guid"].AsString;
			this.userId = jObject["userId"].AsString;
			this.productId = jObject["productId"].AsString;
			this.productName = jObject["title"].AsString;
			this.currency = jObject["currency"].AsString;
			this.price = jObject["price"].AsInt;
			this.priceStr = jObject["priceStr"].AsString;
			this.amount = jObject["amount"].AsInt;
			this.createdTime = MyUtils.parseTimestamp(jObject["createdTime"].ToString(), "yyyy-MM-dd HH:mm:ss");
			return true;
		} catch (Exception e) {
			MyUtils.logError("get exception: " + e);
		}
		return false;
	}
}
