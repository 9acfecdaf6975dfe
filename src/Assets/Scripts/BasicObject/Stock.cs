/*
 * Tracks the player's position in one of 15 stocks: the current and previous price, shares owned
 * and their total cost, from which the average buy price follows. Only ownNumber and totalCost go
 * to and from JSON. index and the prices are set elsewhere.
 */
using UnityEngine;
using LitJson;

public class Stock : MyJsonObject  {
	
	public const int		TOTAL = 15;
	
	public int				index;
	public float			price;
	public float			lastPrice;
	public int				ownNumber;
	public int				totalCost;
	
	//--------------------------------------------------
	public Stock() {
		
	}
	
	public static Stock getInstance(int aIndex) {
		Stock a = new Stock ();
		a.index = aIndex;
		a.init ();
		return a;
	}
	
	private void init() {
	
	}
	
	public override string ToString () {
		return ("[Stock: "+index+"] price: "+price+", lastPrice: "+lastPrice+", ownNumber: "+ownNumber
		        +", totalCost: "+totalCost);
	}
	
	public string getName () {
		// index counts from 0 but the string keys from 1, so index 0 reads "S_STOCK_NAME_1".
		return MyUtils.getString ("S_STOCK_NAME_"+(index+1));
	}
	
	public void increaseOwnNumber(int number) {
		ownNumber += number;
		// Buying adds the rounded cost at the current price; for example, 3 shares at 12.5 add 38.
		totalCost += Mathf.RoundToInt(number * price);
	}
	
	public void decreaseOwnNumber(int number) {
		int orgOwnNumber = ownNumber;
		ownNumber -= number;
		
		// recalculate total cost;
		float rate2 = (float)ownNumber / (float)orgOwnNumber;
		totalCost = Mathf.RoundToInt( (float)totalCost * rate2 );
		
		if (totalCost < 0) {
			totalCost = 0;
		}
	}
	
	public float getAvgBuyPrice() {
		if (ownNumber > 0) {
			// Returns 0 when nothing is owned.
			return (float)totalCost / (float)ownNumber;
		}
		return 0;
	}
	
	public override LitJson.JsonData toJSON() {
		JsonData jsonobj = new JsonData();
		
		jsonobj ["ownNumber"] = new JsonData(ownNumber);
		jsonobj ["totalCost"] = new JsonData(totalCost);
		
		return jsonobj;
	}
	
	public override bool parseJSON(JsonData obj) {
		try {
			ownNumber = obj["ownNumber"].AsInt;
			totalCost = obj["totalCost"].AsInt;
			
			return true;
		} catch (System.Exception e) {
			MyUtils.logError("get exception: "+e);
		}
		return false;
	}
}
