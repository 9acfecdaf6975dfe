/*
 * A timed action, Promotion or HireEmployee, whose remainTime starts at 180 or 300 and is ticked
 * down by countdown. Costs scale with the player's level or with a monster's level, and type and
 * remainTime are saved to and loaded from JSON.
 */
using UnityEngine;
using System;
using LitJson;

public class Strategy : MyJsonObject {
	
	public const int		PROMOTION_TIME = 180;
	public const int		HIRE_EMPLOYEE_TIME = 300;
	/// <summary>
	/// For example, player level 4 costs 30*4=120.
	/// </summary>
	public const int		BASE_REQ_MONEY_PROMOTION = 30; // * level
	public const int		BASE_REQ_MONEY_HIRE_EMPLOYEE = 50;
	
	public enum Type {
		Unknown			= 0,
		Promotion		= 1,
		HireEmployee	= 2
	};
	
	public Strategy.Type	type;
	public int				remainTime;
	
	//--------------------------------------------------
	public Strategy() {
		
	}
	
	public static Strategy getInstance(Type aType) {
		Strategy a = new Strategy ();
		
		a.type = aType;
		a.init ();
		
		return a;
	}
	
	/// <summary>
	/// Unknown leaves remainTime at 0.
	/// </summary>
	private void init() {
		switch (type) {
		case Strategy.Type.Promotion : remainTime = PROMOTION_TIME; break;
		case Strategy.Type.HireEmployee : remainTime = HIRE_EMPLOYEE_TIME; break;
		}
	}
	
	/// <summary>
	/// Returns false only on the call that brings remainTime from 1 to 0. When remainTime is
	/// already 0 it neither decrements nor returns false, so later calls return true.
	/// </summary>
	public bool countdown() {
		if (remainTime > 0) {
			remainTime--;
			if (remainTime == 0)
				return false;
		}
		return true;
	}
	
	public static int getPromotionCost() {
		int ownLevel = GameData.instance.getPlayerLevel ();
		int cost = BASE_REQ_MONEY_PROMOTION * ownLevel;
		
		return cost;
	}
	
	/// <summary>
	/// For example, a level 3 monster costs 50*3=150.
	/// </summary>
	public static int getHireEmployeeCost(Monster m) {
		return (BASE_REQ_MONEY_HIRE_EMPLOYEE * m.level);
	}
	
	////////////////////////////////////////////////////////////////
	/// 
	/// JSON
	/// 
	////////////////////////////////////////////////////////////////
	public override LitJson.JsonData toJSON() {
		JsonData jsonobj = new JsonData();
		
		jsonobj ["type"] = new JsonData((int)type);
		jsonobj ["remainTime"] = new JsonData(remainTime);
		
		return jsonobj;
	}
	
	public override bool parseJSON(JsonData obj) {
		try {
			// The integer is cast without a range check.
			type = (Strategy.Type)obj["type"].AsInt;
			remainTime = obj["remainTime"].AsInt;
			
			return true;
		} catch (System.Exception e) {
			MyUtils.logError("get exception: "+e);
		}
		return false;
	}
}
