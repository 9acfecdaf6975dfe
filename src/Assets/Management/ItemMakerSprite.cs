/*
 * Shows an item maker either as built or as a level-zero placeholder, and tracks the item it is
 * building. Start calls init. If the ItemMaker data reports itself built, init swaps in the atlas
 * sprite, turns the Animator on and shows every child except the spark, each sorted above the
 * parent. Otherwise displayAsLevel0 hides all children. Build progress lives on dataobj:
 * isInBuilding reads it, increaseBuildingPercent advances it and reset clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemMakerSprite : MyObject
{
	public ItemMaker dataobj;
	public Vector2 makingPosOffset;
	public bool bAnimating = false;
	public Item lastBuildingItem;

	public EmployeeSprite workingEmployee;

	public override string ToString ()
	{
		string itemName = (dataobj.buildingItem != null) ? dataobj.buildingItem.getName () : "None";
		string monsterName = (workingEmployee != null) ? workingEmployee.displayName : "None";

		return "[" + this.name + "] buildingItem: " + itemName + ", buildingPercent: " + dataobj.buildingPercent + ", occupied monster: " + monsterName;
	}

	protected override void Start()
	{
		base.Start ();

		init ();
	}

	public void init()
	{
		if (dataobj.isAlreadyBuilt()) {
			string itemName = dataobj.getSpriteName();
			Sprite sprite = MyUtils.getSpriteFromSheet(itemName, "store_atlas");
			MyUtils.changeSprite (this, sprite);

			//enable animation
			Animator ani = this.GetComponent<Animator> ();
			if (ani != null) {
				ani.enabled = true;
			}

			//show all children except the spark
			foreach (Transform child in transform) {
				// A child is active only when its name differs from "spark", so the spark stays
				// hidden until showSpark.
				child.gameObject.SetActive (string.Compare(child.gameObject.name,"spark") != 0);

				// Children with a MyObject set their own order through initSortingOrder. Others
				// get the parent's order plus a fixed offset: with a parent at 5, store_pot goes
				// to 155, spark to 25, forger to 15 and any other child to 6.
				MyObject com = child.GetComponent<MyObject> ();
				if (com != null) {
					com.initSortingOrder (10);
				} else {
					int parentSortingOrder = MyUtils.getSortingOrder (this.gameObject);

					int childOffset = 1;
					if (string.Compare (child.gameObject.name, "spark") == 0) {
						childOffset = 20;
					} else if (string.Compare (child.gameObject.name, "forger") == 0) {
						childOffset = 10;
					} else if (string.Compare (child.gameObject.name, "store_pot") == 0) {
						childOffset = 150;
					}
				
					MyUtils.setSortingOrder (child.gameObject, parentSortingOrder + childOffset);
				}
			}
		} else {
			displayAsLevel0 ();
		}
	}

	public void displayAsLevel0()
	{
		// The level-zero look uses a fixed sprite name rather than the data object's sprite name.
		Sprite sprite = MyUtils.getSpriteFromSheet("store_item_maker_level_0", "store_atlas");
		MyUtils.changeSprite (this, sprite);

		//disable animation
		Animator ani = this.GetComponent<Animator> ();
		if (ani != null) {
			ani.enabled = false;
		}

		//hide all children
		foreach (Transform child in this.transform) {
			child.gameObject.SetActive (false);
		}
	}

	public void show()
	{
		gameObject.SetActive (true);
	}

	public void hide()
	{
		gameObject.SetActive (false);
	}

	public void showSpark()
	{
		Transform tr = this.transform.Find ("spark");
		if (tr != null) {
			tr.gameObject.SetActive (true);
		}
	}

	public void hideSpark()
	{
		Transform tr = this.transform.Find ("spark");
		if (tr != null) {
			tr.gameObject.SetActive (false);
		}
	}

	public Vector2 getMakingPos()
	{
		// The making position is the centre-bottom point shifted by makingPosOffset.
		Vector2 pos = getCenterBottomPos ();
		pos.x += makingPosOffset.x;
		pos.y += makingPosOffset.y;

		return pos;
	}

	public bool isInBuilding()
	{
		// An item counts as in progress only while one is set and the percent is below 100. At 100
		// or more it counts as finished, even though buildingItem is still set.
		return (dataobj.buildingItem != null) && dataobj.buildingPercent < 100f;
	}

	public void reset()
	{
		dataobj.buildingItem = null;
		dataobj.buildingPercent = 0;
	}

	public float increaseBuildingPercent(float val)
	{
		// The sum is not capped and can pass 100. The new total is returned so the caller can
		// compare it itself.
		dataobj.buildingPercent += val;
		return dataobj.buildingPercent;
	}

	public int getLastBuildNumber()
	{
		// With no data object this reports 1, and setLastBuildNumber then does nothing.
		if (dataobj != null) {
			return dataobj.lastBuildNumber;
		} else {
			return 1;
		}
	}

	public void setLastBuildNumber(int val)
	{
		if (dataobj != null) {
			dataobj.lastBuildNumber = val;
		}
	}
}
