/*
 * Describes a hireable staff member: random appearance, six abilities rolled from the player
 * level, a salary derived from those abilities, jobs held as bit flags, and a day counter that
 * signals paydays. getInstance rolls a new employee through init (style, abilities, guid, name,
 * then salary, which depends on the abilities). The bare constructor leaves fields at their
 * defaults so parseJSON can fill them from saved data. toJSON and parseJSON round-trip the stored
 * fields, and parseJSON clamps banked ability points on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random=UnityEngine.Random;

public class Employee : MyJsonObject {
// attributes ==============================================================================================
	public string guid;
	public string name;		// optional
	public int salary;		// reyalty...
	public int workedDays;
	public int paySalaryCount; 	// total amount of days of paying the salary...
	/// <summary>
	/// Raised by attemptIncreaseAbility, lowered by consumeAbilityPts, and capped at
	/// MAX_REMAIN_ABILITY_POINTS when loaded.
	/// </summary>
	public int abilityPts;	// bonus points of abilities => all kinds of abilities are distributed evenly.
	public int job;			// see bit enum Job
	public int earnedSalary;// cached salary...
	public bool hasCustImage;

// abilities ========================
	public int stamina;						// hp bonus => increase player max HP.
	public int moveSpeed;			// building bonus => reduce the time of any consturction.
	public int cashier;						// cashier bonus => increase the income amount after serving the shopping cart.
	public int craft;						// crafting bonus => reduce time of any craftoin
	public int repair;						// repairing bonus => reduce time of any repairment
	public int solicit;						// soliciting bonus => increase the amount of attracting monsters
// abilities ========================

	public int style = 1;					// diversity
	/// <summary>
	/// Set by increaseAbilityPts and not cleared by this class.
	/// </summary>
	public bool bHasIncrAbilityPts;		// indicates for game view message display
	public bool bSleeping;			// sleepy => rest
// attributes ==============================================================================================

	// max_ability_value will be calc. by the level of player, the higher game lvl the higher bonus will get
	public const int MAX_REMAIN_ABILITY_POINTS = 99;
	/// <summary>
	/// Serves as the per-ability limit in isFullAbility, as the level divisor in init, and as the
	/// count of name variants in generateName.
	/// </summary>
	public const int MAX_SINGLE_ABILITY_POINTS = 10;

	public const int TOTAL_ABILITY_TYPES = 6;

	public const int SALARY_BASE = 50;
	public const int GAIN_ABILITY_POINT_CHANCE = 30;	// 30% to incr. an ability point
	/// <summary>
	/// Days of work between paydays, and also the number of daily salaries charged as the hire
	/// cost.
	/// </summary>
	public const int PAY_SALARY_DAYS = 7;
	public const int MAX_PAY_SALARY_COUNT = 7;

	/// <summary>
	/// Bit values, so one employee can hold several jobs at once; Unknown sets no bit.
	/// </summary>
	public enum Job {
		Unknown     = 0,
		Cashier     = 1 << 0,
		Craft     	= 1 << 1,
		Repair    	= 1 << 2,
		Solicit   	= 1 << 3,
	}

	// the abilities in the order the info dialog lists them
	public enum Ability {
		/// <summary>
		/// Count equals 6, the same as TOTAL_ABILITY_TYPES.
		/// </summary>
		Stamina, MoveSpeed, Cashier, Craft, Repair, Solicit, Count
	}

	public Employee() {}

	public static Employee getInstance() {
		Employee res = new Employee ();
		res.init ();
		return res;
	}

	void init() {
		style = MyUtils.randomInt (5) + 1;
		// ability should be calc. by the game level
		int barId = GameData.instance.getPlayerLevel();
		// Example: player level 25 gives 25/10 + 2 = 4, and each ability is drawn with
		// randomInt(4).
		int abilityBorder = (barId / MAX_SINGLE_ABILITY_POINTS) + 2;
		stamina = MyUtils.randomInt (abilityBorder);
		moveSpeed = MyUtils.randomInt (abilityBorder);
		cashier = MyUtils.randomInt (abilityBorder);
		craft = MyUtils.randomInt (abilityBorder);
		repair = MyUtils.randomInt (abilityBorder);
		solicit = MyUtils.randomInt (abilityBorder);

		generateGUID ();
		generateName();
		calculateSalary ();
	}

	public override string ToString () {
		return "[Employee: "+guid+"] style: " + style + ", name: " + name + ", salary: " + salary + ", workedDays: " + workedDays + ", abilityPts: " + abilityPts + ", job: " + job + ", earnedSalary: " + earnedSalary + ", abilities: ["+stamina+","+moveSpeed+","+cashier+","+craft+","+repair+","+solicit+"]";
	}

	#region functions
	/// <summary>
	/// Does nothing if a guid already exists; the "N" format gives 32 hex digits without hyphens,
	/// and the result also names the portrait file.
	/// </summary>
	public string generateGUID() {
		if (guid == null) {
			guid = System.Guid.NewGuid().ToString("N");
		} 
		return guid;
	}

	void generateName() {
		// Keeps a loaded name; otherwise picks first and last names independently from the
		// localized string table.
		if (name == null) {
			int fnameIndex = MyUtils.randomInt(MAX_SINGLE_ABILITY_POINTS) + 1; // random value [1, MAX_SINGLE..]
			String fname = MyUtils.getString("S_EMPLOYEE_DEFAULT_FIRST_NAME_" + fnameIndex);
			int lnameIndex = MyUtils.randomInt(MAX_SINGLE_ABILITY_POINTS) + 1; // random value [1, MAX_SINGLE..]
			String lname = MyUtils.getString("S_EMPLOYEE_DEFAULT_LAST_NAME_" + lnameIndex);

			name = fname + " " + lname;
		}
	}

	// needed for calculation of salary
	public int getTotalAbilities() {
		int res = stamina + moveSpeed + cashier + craft + repair + solicit;		
		return res;
	}

	/// <summary>
	/// Tests only the sum against 60, not each ability against 10.
	/// </summary>
	public bool isFullAbility () {
		int total = getTotalAbilities ();
		int maxVal = MAX_SINGLE_ABILITY_POINTS * TOTAL_ABILITY_TYPES;	// 10*6 = 60
		return total >= maxVal;
	}

	void calculateSalary() {
		// Runs only while salary is 0, so a loaded salary is kept. Example: abilities totalling 6
		// give (6 + 2) * 50 = 400.
		if (salary == 0) {
			int abilityPts = getTotalAbilities ();
			salary = (abilityPts + 2) * SALARY_BASE;
		}
	}

	public int getHireCost() {
		// Example: a salary of 400 gives a hire cost of 2800.
		return salary * PAY_SALARY_DAYS;
	}

	/// <summary>
	/// Builds the employee sprite, puts the saved portrait on the Cust child when one loads, and on
	/// request tints the Tshirt child with the game colour, enlarges it to 1.05 and overlays the
	/// saved drawing.
	/// </summary>
	public GameObject createImageObj(float size = 100, string name = null, bool bLoadTshirt = true) {
		GameObject obj = Monster.createImageObjByType (Monster.Type.Employee, style, MyColor.white, size, name, false);
		GameObject cust = obj.transform.Find("Cust").gameObject;
		if (cust != null) {
			Sprite sp = getCustSprite ();
			if (sp != null) {
				MyUtils.changeSprite (cust, sp);
				cust.transform.localScale = Vector2.one;
				cust.SetActive (true);
			} 
		}

		GameObject tshirt = obj.transform.Find("Tshirt").gameObject;
		if (tshirt != null) {
			tshirt.SetActive (true);
			if (bLoadTshirt) {
				// The overlay is sized square from the shirt's boundary width.
				float borderSize = MyUtils.getBoundarySize(tshirt).x;
				Color color = GameData.instance.getTshirtColor ();
				MyUtils.setColor (tshirt, color);
				tshirt.transform.localScale = new Vector2 (1.05f, 1.05f);
				// read png from app's local
				string fname = GameManager.getStaticDrawingTshirtFilePath();
				Sprite sp = MyUtils.loadPNG2Sprite(fname);
				if (sp != null) {
					GameObject go = MyUtils.createImageGameObject (sp);
					go.SetSize (new Vector2 (borderSize, borderSize));
					go.transform.SetParent (tshirt.transform);
					go.transform.localPosition = Vector2.zero;
				}
			}
		} 

		return obj;
	}

	public bool attemptIncreaseAbility () {	// 30% to incr. an ability pt.
		if (MyUtils.chance (GAIN_ABILITY_POINT_CHANCE)) {
			increaseAbilityPts (1);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds points only while fewer than 99 are banked and the ability total is below 60; otherwise
	/// nothing changes.
	/// </summary>
	void increaseAbilityPts(int points=1) {
		if (abilityPts < MAX_REMAIN_ABILITY_POINTS) {
			if (!this.isFullAbility ()) {
				abilityPts += points;
				bHasIncrAbilityPts = true;
			} else {
				logWarning ("abilities is full!");
			}
		}
	}

	public void consumeAbilityPts(int points) {
		abilityPts -= points;
		// Each spent point adds half of SALARY_BASE. Example: 3 points give 3*50/2 = 75 more
		// salary.
		salary = salary + points * SALARY_BASE/2;
	}

	/// <returns><c>true</c>, if switched job was on, <c>false</c> otherwise.</returns>
	public bool switchJob(Job aJob) {	// on/off switch for job
		// A nonzero AND means the bit is on. Passing Unknown (0) always finds it off, leaves job
		// unchanged and returns true.
		int anInt = (int)aJob;
		if( (job & anInt) > 0) {	// bit operation: & AND,  if is on
			unsetJob (aJob);
			return false;
		} else {	// is off
			setJob (aJob);	
			return true;
		}
	}

	public void setJob(Job aJob) {	// turn on
		int anInt = (int)aJob;
		job = job | anInt;
	}

	public void unsetJob(Job aJob) {	// turn off
		int anInt = (int)aJob;
		// Clears only this job's bit and leaves the others as they are.
		job = job & ~anInt;
	}

	public string getCustImageFilePath() {
		// Keyed by guid, so the guid must exist before the portrait is saved or loaded.
		string portrait = "e_"+guid;
		string path = GameData.getUserDataDirPath () + "/" + portrait + ".png";
		return path;
	}

	public Sprite getCustSprite() {
		string path = getCustImageFilePath ();
		return MyUtils.loadPNG2Sprite (path);
	}

	/// <summary>
	/// Subtracts one pay period at most per call and keeps the remainder. Example: 6 + 3 = 9
	/// becomes 2, returns true, and paySalaryCount rises unless it is already at 7.
	/// </summary>
	public bool increaseWorkedDays(int val=1) {
		workedDays += val;
		if (workedDays >= PAY_SALARY_DAYS) {
			workedDays -= PAY_SALARY_DAYS;
			if (paySalaryCount < MAX_PAY_SALARY_COUNT) {
				paySalaryCount++;
			}
			return true;
		}
		return false;
	}

	#endregion functions

	/// <summary>
	/// Writes the fields parseJSON reads; bSleeping and bHasIncrAbilityPts are not written.
	/// </summary>
	public override LitJson.JsonData toJSON () {
		LitJson.JsonData res = new LitJson.JsonData ();
		res["guid"] = new LitJson.JsonData(this.guid);
		res["name"] = new LitJson.JsonData(this.name);
		res["style"] = new LitJson.JsonData(this.style);
		res["salary"] = new LitJson.JsonData(this.salary);
		res["workedDays"] = new LitJson.JsonData(this.workedDays);
		res["paySalaryCount"] = new LitJson.JsonData(this.paySalaryCount);
		res["abilityPts"] = new LitJson.JsonData(this.abilityPts);
		res["job"] = new LitJson.JsonData(this.job);
		res["earnedSalary"] = new LitJson.JsonData(this.earnedSalary);
		res["hasCustImage"] = new LitJson.JsonData(this.hasCustImage);
		res["stamina"] = new LitJson.JsonData(this.stamina);
		res["moveSpeed"] = new LitJson.JsonData(this.moveSpeed);
		res["cashier"] = new LitJson.JsonData(this.cashier);
		res["craft"] = new LitJson.JsonData(this.craft);
		res["repair"] = new LitJson.JsonData(this.repair);
		res["solicit"] = new LitJson.JsonData(this.solicit);
		return res;
	}

	public override bool parseJSON (LitJson.JsonData data) {
		// Each missing key keeps the field's current value. If a read throws, fields already
		// assigned stay assigned, the error is logged and false is returned.
		try {
			IDictionary<string, LitJson.JsonData> dict = data.AsObject;
			if (dict.ContainsKey("guid")) {
				this.guid = dict["guid"].AsString;
			}

			if (dict.ContainsKey("name")) {
				this.name = dict["name"].AsString;
			}

			if (dict.ContainsKey("style")) {
				this.style = dict["style"].AsInt;
			}

			if (dict.ContainsKey("salary")) {
				this.salary = dict["salary"].AsInt;
			}

			if (dict.ContainsKey("workedDays")) {
				this.workedDays = dict["workedDays"].AsInt;
			}

			if (dict.ContainsKey("paySalaryCount")) {
				this.paySalaryCount = dict["paySalaryCount"].AsInt;
			}

			if (dict.ContainsKey("abilityPts")) {
				this.abilityPts = dict["abilityPts"].AsInt;
			}

			if (dict.ContainsKey("job")) {
				this.job = dict["job"].AsInt;
			}

			if (dict.ContainsKey("earnedSalary")) {
				this.earnedSalary = dict["earnedSalary"].AsInt;
			}

			if (dict.ContainsKey("hasCustImage")) {
				this.hasCustImage = dict["hasCustImage"].AsBool;
			}

			if (dict.ContainsKey("stamina")) {
				this.stamina = dict["stamina"].AsInt;
			}

			if (dict.ContainsKey("moveSpeed")) {
				this.moveSpeed = dict["moveSpeed"].AsInt;
			}

			if (dict.ContainsKey("cashier")) {
				this.cashier = dict["cashier"].AsInt;
			}

			if (dict.ContainsKey("craft")) {
				this.craft = dict["craft"].AsInt;
			}

			if (dict.ContainsKey("repair")) {
				this.repair = dict["repair"].AsInt;
			}

			if (dict.ContainsKey("solicit")) {
				this.solicit = dict["solicit"].AsInt;
			}

			// Clamps a saved value above 99 down to the cap that increaseAbilityPts respects.
			if (this.abilityPts > MAX_REMAIN_ABILITY_POINTS) {
				this.abilityPts = MAX_REMAIN_ABILITY_POINTS;
			}

			return true;

		} catch (Exception e) {
			MyUtils.logError ("get exception: " + e);
		}
		return false;
	}

}
