/*
 * MaterialProduct records an amount of a material together with its gem value and creation time,
 * and converts to and from JSON through the MyJsonObject overrides. getInstance sets type and
 * amount, computes gems from the material's per-unit value, and stamps the creation time.
 * getRemainTime measures that time against a two-hour wait.
 */
using System;
using LitJson;

/*
 * A product is a material processed by factory
 */

public class MaterialProduct : MyJsonObject
{
	/// <summary>
	/// Makes the per-unit gem value 20% above the material's base value.
	/// </summary>
	private const float GEMS_FACTOR = 1.2f;

	public ItemMaterial.Type type;
	public int amount;
	public int gems;
	public DateTime createdTime = MyUtils.getNowDate();

	public MaterialProduct() {
	}

	/// <summary>
	/// calculateGems reads both type and amount, so it must run after they are set.
	/// </summary>
	public static MaterialProduct getInstance( ItemMaterial.Type aType, int aAmount ) {
		MaterialProduct instance = new MaterialProduct();
		instance.type = aType;
		instance.amount = aAmount;
		instance.calculateGems();
		instance.createdTime = MyUtils.getNowDate();
		return instance;
	}

	public override string ToString() {
		return "[MaterialProduct: " + this.type + "] amount: " + amount +
			", gems: " + gems;
	}

	void calculateGems() {
		// If evalGems returns 5, each unit is worth 6 gems and amount 3 gives 18. Amount 0, or any
		// product rounding below 1, is raised to 1.
		float gemsPerUnit = ItemMaterial.evalGems( type ) * GEMS_FACTOR;
		
		gems = UnityEngine.Mathf.RoundToInt( amount * gemsPerUnit );
		if ( gems < 1 ) {
			gems = 1;
		}
	}

	/**
	 * can collect after two hours
	 */
	public int getRemainTime() {
		// Adds the 7200-second wait to createdTime and compares that moment with now through
		// MyUtils.getDiffSeconds.
		TimeSpan diff = System.TimeSpan.FromSeconds( 7200 );
		DateTime collectTimedate = createdTime.Add( diff );
		DateTime now = MyUtils.getNowDate();
		int remainTimeInSeconds = MyUtils.getDiffSeconds( now, collectTimedate );
		return remainTimeInSeconds;
	}

	public override JsonData toJSON() {
		JsonData result = new JsonData();
		result[ "type" ] = new JsonData( (int)type );
		result[ "amount" ] = new JsonData( amount );
		result[ "gems" ] = new JsonData( gems );
		result[ "createdTime" ] = new JsonData( MyUtils.getTimestamp( createdTime ) );
		return result;
	}

	/// <summary>
	/// When a read fails, the fields already assigned keep their new values and false is returned
	/// after logging.
	/// </summary>
	public override bool parseJSON( JsonData obj ) {
		try {
			this.type = (ItemMaterial.Type)obj[ "type" ].AsInt;
			this.amount = obj[ "amount" ].AsInt;
			this.gems = obj[ "gems" ].AsInt;
			this.createdTime = MyUtils.parseTimestamp( obj[ "createdTime" ].AsString, "yyyy-MM-dd HH:mm:ss" );
			return true;
		}
		catch ( Exception e ) {
			MyUtils.logError( "get exception: " + e );
		}
		return false;
	}

}
