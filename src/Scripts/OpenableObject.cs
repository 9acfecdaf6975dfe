/*
 * Base for clickable containers on the map that hold game objects and spill them out when opened.
 * A subclass fills contents, mostly through the generate methods, which need the adventure scene
 * to be set and create most pickups with their trigger flag off. After the container lands,
 * afterJump parents the contents to it at its own position and hides them. open runs once. It
 * reparents the contents to the container's parent, shows and scatters them, removes the collider
 * and notifies removeCB. By default it then fades the container out half a second later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class OpenableObject : MyObject {	
	public delegate void OnTriggerCallback(OpenableObject obj);
	public delegate void OnRemoveCallback(OpenableObject obj);
	public OnRemoveCallback triggerCB;
	public OnRemoveCallback removeCB;
	
	public delegate Player GetPlayerCB();
	public GetPlayerCB getPlayerCB;
	
	/// <summary>
	/// Holds the generated pickups until open; getContents returns this same list.
	/// </summary>
	protected List<GameObject> contents = new List<GameObject>();
	protected AdventureScene advScene;
	protected MyScene scene;	
	protected bool bOpened = false;	
	protected float contentJumpPower = 1f;
	
	public abstract void initContent();

	public void setContentJumpPower(float val) {
		contentJumpPower = val;
	}
	
	protected override void OnMouseUpAsButton() {
		base.OnMouseUpAsButton();
		// Clicks that land on the GUI do not count as a trigger.
		if(!MyUtils.isClickingGUI() && triggerCB != null) {
			triggerCB(this);
		}
	}
	
	public virtual Vector2 getOpenPos(bool bFromLeft) {
		Vector2 pos = MyUtils.getColliderPosition(this);		
		Vector2 size = MyUtils.getColliderSize(this);		
		float width = size.x;
		float height = size.y;
		
		// Moves y from the collider center to 0.1 above its bottom edge, and moves x 0.15 past the
		// chosen side. A 1 by 2 collider at (0, 0) gives (-0.65, -0.9) from the left.
		pos.y -= height / 2f - 0.1f;
		
		float offset = 0.15f;
		if(bFromLeft) {
			pos.x -= width / 2f + offset;
		}
		else {
			pos.x += width / 2f + offset;
		}
		return pos;
	}
	
	public virtual bool open(bool bAutoDestroy = true) {
		// Once bOpened is set, later calls return false and do not show the contents again.
		if(!bOpened) {
			bOpened = true;
			showContents();
			removeCollider();
			if(removeCB != null) {
				removeCB(this);
			}
			
			if(bAutoDestroy) {
				delayProcess(0.5f, delegate() {
					if(isValid) {
						Fade.OutAndDestroy(gameObject, 0.5f);
					}
				});
			}
			return true;
		}
		return false;
	}
	
	public virtual void setupContents() {
		foreach(GameObject go in contents) {
			MyObject mobj = go.GetComponent<MyObject>();
			mobj.transform.SetParent(transform);
			Vector3 p = transform.position;
			p.z = 0f;
			mobj.transform.position = p;
			mobj.initSortingOrder();
			mobj.setVisible(false);
		}
	}
	
	public List<GameObject> getContents() {
		return contents;
	}
	
	public virtual void showContents() {
		foreach(GameObject go in contents) {
			if(go != null) {
				int rand = MyUtils.randomInt(360);
				go.transform.rotation = Quaternion.Euler(0f, 0f, rand);
				MyObject mobj = go.GetComponent<MyObject>();
				// Moving each content to the container's parent keeps it in the scene after the
				// container fades and is destroyed.
				mobj.transform.SetParent(transform.parent);
				mobj.setVisible(true);
				mobj.jumpRandomly(contentJumpPower);
			}
		}
	}

	public void generateGolds(int count, bool bRandom = true) {
		if(advScene == null) {
			return;
		}

		Land land = advScene.getLand();
		
		if(bRandom) {
			// Spreads the count by half each way: 5 becomes a pick between 3 and 7, while 1 stays
			// 1 because delta is 0.
			int delta = count / 2;
			int min = count - delta;
			int max = count + delta;
			count = MyUtils.randomIntWithin(min, max);
		}
		
		for(int i = 0; i < count; i++) {
			Gold gold = Gold.getInstanceByLv(land.minMonsterLv);
			gold.adventureScene = advScene;
			gold.generalScene = scene;
			gold.setTriggerFlag(false);
			contents.Add(gold.gameObject);
		}
	}
	
	public void generateGems(int count) {
		for(int i = 0; i < count; i++) {
			Gem gem = Gem.getInstance(1);
			gem.adventureScene = advScene;
			gem.generalScene = scene;
			contents.Add(gem.gameObject);
		}
	}
	
	public void generateWoods(int count, bool bRandom = true) {
		if(advScene == null) {
			return;
		}
		
		Land land = advScene.getLand();
		if(land.bFromQuest) {
			generateMaterialsByEnemyLv(count, 100, 10, bRandom);
		}
		else {
			generateMaterialsByTypeList(count, land.woodTypes);
		}
	}
	
	public void generateOres(int count, bool bRandom = true) {
		if(advScene == null) {
			return;
		}
		Land land = advScene.getLand();
		if(land.bFromQuest) {
			generateMaterialsByEnemyLv(count, 200, 10, bRandom);
		}
		else {
			generateMaterialsByTypeList(count, land.oreTypes);
		}
	}
	
	public void generateHerbs(int count, bool bRandom = true) {
		if(advScene == null) {
			return;
		}
		Land land = advScene.getLand();
		if(land.bFromQuest) {
			generateMaterialsByEnemyLv(count, 300, 12, bRandom, 9);
		}
		else {
			generateMaterialsByTypeList(count, land.herbTypes);
		}
	}
	
	public void generateMaterialsByEnemyLv(int count, int baseType, int topLevel, bool bRandom = true, int levelFactor = 10) {
		if(advScene == null) {
			return;
		}

		if(bRandom) {
			// Spreads the count by a third each way: 6 becomes a pick between 4 and 8.
			int delta = count / 3;
			int min = count - delta;
			int max = count + delta;
			count = MyUtils.randomIntWithin(min, max);
		}
			
		Land land = advScene.getLand();
		// Type indexes come from the land's level band. With levelFactor 10, levels 35 to 52 give
		// indexes 1 to 5, so wood yields types 101 to 105. Both indexes are capped at topLevel -
		// 1, and the lower one is also kept at 0 or more.
		int minIndex = land.minMonsterLv / levelFactor - 2;
		int maxIndex = land.maxMonsterLv / levelFactor;
		
		if(minIndex < 0) {
			minIndex = 0;
		}
		if(minIndex > topLevel - 1) {
			minIndex = topLevel - 1;
		}
		if(maxIndex > topLevel - 1) {
			maxIndex = topLevel - 1;
		}
		
		for(int i = 0; i < count; i++) {
			int typeIndex = MyUtils.randomIntWithin(minIndex, maxIndex);
			int iType = baseType + typeIndex;
			ItemMaterial.Type type = (ItemMaterial.Type)iType;
			generateMaterial(type);
		}
	}

	public void generateMaterialsByTypeList(int count, List<ItemMaterial.Type> typeList) {		
		if(typeList != null && typeList.Count > 0) {
			for(int i = 0; i < count; i++) {
				// Types are picked uniformly, with repeats allowed. A null or empty list adds
				// nothing and only logs a warning.
				int index = MyUtils.randomInt(typeList.Count);
				ItemMaterial.Type type = typeList[index];
				generateMaterial(type);
			}
		}
		else {
			logWarning("typeList is empty!");
		}
	}

	public void generateRandomSpecialMaterial() {
		ItemMaterial.Type type = ItemMaterial.getRandomSpecialType();
		generateMaterial(type);
	}
	
	public void generateMaterial(ItemMaterial.Type type) {
		ItemMaterial material = ItemMaterial.getInstance(type);
		// A type without an instance is skipped with a warning, so fewer items than requested may
		// be added.
		if(material != null) {
			material.adventureScene = advScene;
			material.generalScene = scene;
			material.setTriggerFlag(false);
			contents.Add(material.gameObject);
		}
		else {
			logWarning("cannot generate the material!");
		}
	}

	public void genrateItem(Item.Quality itemQuality) {
		if(advScene == null) {
			return;
		}
		Land land = advScene.getLand();

		int r = MyUtils.randomInt(100);
		// Item level is minMonsterLv / 10 + 1, so 25 gives 3. Qualities from Dull up split evenly
		// between weapon and armor. Lower qualities also allow a potion at level minMonsterLv / 20
		// + 1, which is 2 here.
		int lv = land.minMonsterLv / 10 + 1;

		Item item = null;
		if(itemQuality >= Item.Quality.Dull) {
			if(r < 50) {
				item = Weapon.getInstance(Weapon.Type.Unknown, lv, itemQuality);
			}
			else {
				item = Armor.getInstance(Armor.Type.Unknown, lv, itemQuality);
			}
		}
		else {
			if(r < 33) {
				item = Weapon.getInstance(Weapon.Type.Unknown, lv, itemQuality);
			}
			else if(r < 66) {
				item = Armor.getInstance(Armor.Type.Unknown, lv, itemQuality);
			}
			else {
				lv = land.minMonsterLv / 20 + 1;
				item = Potion.getInstance(Potion.Type.Unknown, lv);
			}
		}
		
		CollectableItem cItem = CollectableItem.getInstance(item);
		cItem.adventureScene = advScene;
		cItem.generalScene = scene;
		cItem.setTriggerFlag(false);
		contents.Add(cItem.gameObject);		
	}
	
	public void generateRecipe() {
		if(advScene == null) {
			return;
		}
		Land land = advScene.getLand();
		
		int lv = 1;
		int r = MyUtils.randomInt(100);
		RecipeObject recipeObj = null;
		string content = string.Empty;
		int midLv = (land.minMonsterLv + land.maxMonsterLv) / 2;

		if(r < 33) {
			content = "weapon";
			lv = midLv / 10;
			// Tries up to two levels above midLv / 10, capped at 10. For example, midLv 45 tries
			// level 5, then tries 6 only if level 5 has no unlearned weapon type.
			for(int i = 0; i < 2; i++) {
				lv += 1;
				if(lv > 10) {
					lv = 10;
				}
				List<Weapon.Type> typeList = GameData.instance.getUnlearnedWeaponPrototypeList(lv);
				if(typeList != null && typeList.Count > 0) {
					int index = MyUtils.randomInt(typeList.Count);
					Weapon.Type type = typeList[index];
					recipeObj = RecipeObject.getInstance(Item.Kind.Weapon, (int)type, lv);
				}
				if(recipeObj != null) {
					break;
				}
			}
		}
		else if(r < 66) {
			content = "armor";
			lv = midLv / 10;
			for(int i = 0; i < 2; i++) {
				lv += 1;
				if(lv > 10) {
					lv = 10;
				}
				List<Armor.Type> typeList = GameData.instance.getUnlearnedArmorPrototypeList(lv);
				if(typeList != null && typeList.Count > 0) {
					int index = MyUtils.randomInt(typeList.Count);
					Armor.Type type = typeList[index];
					recipeObj = RecipeObject.getInstance(Item.Kind.Armor, (int)type, lv);
				}
				if(recipeObj != null) {
					break;
				}
			}
		}
		else {
			content = "potion";
			// Potions get a single try at midLv / 20 + 1, capped at 5; if no unlearned type
			// exists, nothing is added.
			lv = midLv / 20 + 1; // 1 ~ 5
			if(lv > 5) {
				lv = 5;
			}
			List<Potion.Type> typeList = GameData.instance.getUnlearnedPotionPrototypeList(lv);
			if(typeList != null && typeList.Count > 0) {
				int index = MyUtils.randomInt(typeList.Count);
				Potion.Type type = typeList[index];
				recipeObj = RecipeObject.getInstance(Item.Kind.Potion, (int)type, lv);	
			}
		}
		
		if(recipeObj != null) {
			recipeObj.adventureScene = advScene;
			recipeObj.generalScene = scene;
			recipeObj.setTriggerFlag(false);			
			contents.Add(recipeObj.gameObject);
		}
	}			
	
	protected override void afterJump() {
		initSortingOrder();
		setupContents();
	}	
}
