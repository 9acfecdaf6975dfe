/*
 * Lets the player drag equipment sprites between a grid floor and a scrollable stash strip, and
 * handles the shared objects around that: placed-sprite queries, crafting progress panels, flying
 * item animations and the final step of an enchant. Every sprite built in showEquipments or
 * showStashEquipment gets the same set of callbacks, so a drag runs isAbleToDragEquipment,
 * setDraggingObject, onDragBeginEquipment and onDraggingEquipment, and then ends in onPutEquipment
 * or in the onRevertEquipment/didRevertEquipment pair. The shared state is draggingObj (a
 * single-drag lock), the equipments and stashEquipments lists, the running
 * totalStashEquipmentWidth and craftingItemPanelList, which is keyed by reference id. Equipment
 * data stays in GameData and is tied to its placed sprite through presentedSpriteObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

using DG.Tweening;

using Stores;

public partial class GameScene : MyScene {

	///////////////////////////////////////////////////////////////

	bool isAbleToDragEquipment(EquipmentSprite eqs) {
		// draggingObj works as a lock. When it is null any sprite may start a drag, and the sprite
		// that holds it may keep dragging; every other sprite is refused.
		if(draggingObj == null || draggingObj == eqs.gameObject) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Takes the lock for this sprite. With bTemporary, the delayed callback sets draggingObj back
	/// to null after 0.4 seconds, whichever object holds it by then.
	/// </summary>
	void setDraggingObject(EquipmentSprite eqs, bool bTemporary = false) {
		draggingObj = eqs.gameObject;
		if(bTemporary) {
			MyUtils.delayProcess(0.4f, delegate() {
				draggingObj = null;
			});
		}
	}
	
	/// <summary>
	/// Runs while a sprite moves. It returns true when the footprint is fully placeable. If the
	/// first occupied axis has not changed, the earlier claim stands and true is returned without a
	/// recheck. If it has changed, the old cells are released and new ones claimed, and the result
	/// is true only when setOccupiedGrids reports exactly getOccupiedCount cells; for example, 3
	/// reported against 4 required gives false. A null sprite gives false.
	/// </summary>
	bool onDraggingEquipment(EquipmentSprite eqs) {
		if(eqs != null) {
			// The old axis must be read before initEquipmentFirstAxis runs, because that call
			// refreshes eqs.firstOccupiedAxis, which onPutEquipment reads after calling it.
			Vector2 prevFirstOccuppiedAxis = eqs.firstOccupiedAxis;
			Vector2 firstOccupiedAxis = initEquipmentFirstAxis(eqs);
			if(firstOccupiedAxis != prevFirstOccuppiedAxis) {
				clearOccupiedGrids(eqs, prevFirstOccuppiedAxis);
				
				int occupiedCount = setOccupiedGrids(eqs);
				if(occupiedCount == eqs.dataobj.getOccupiedCount()) {
					return true;
				}
			}
			else {
				return true;
			}
		}
		return false;
	}
	
	void onDragBeginEquipment(EquipmentSprite eqs) {
		// A decoration has its effect on the surrounding grids undone as soon as it is lifted.
		// Other equipment needs nothing at drag start.
		if(eqs.isDecoration()) {
			DecorationSprite ds = eqs as DecorationSprite;
            restoreGridsWithDecoration(ds);
		}
	}

	/// <summary>
	/// Drop handler. True means the drop was taken, either stashed or snapped onto the grid. False
	/// covers an equipment that the employee is operating, a drop outside both areas, and a grid
	/// spot where not every required cell could be claimed.
	/// </summary>
	bool onPutEquipment(EquipmentSprite eqs) {
		if(player.employee.getOperatingEquipment() == eqs) {
			alert ("S_ALERT_EQUIPMENT_IS_OPERATING");	
			return false;
		}
		
		draggingObj = null;
		
		Equipment eq = eqs.dataobj;
		bool bFinished = false;
		// The drop test uses the sprite's bottom centre raised by 0.1 world units, not its pivot.
		Vector2 bottomPos = eqs.getCenterBottomPos();
		bottomPos.y += 0.1f;
		
		Transform stashPanel = stashArea.transform.Find ("Background");
		if(MyUtils.isPosInsideArea(bottomPos, stashPanel.gameObject)) {
			// Dropping a sprite that is already stashed back onto the stash only redraws the list,
			// so it takes its slot again.
			if(eq.bStashed) {
				showStashEquipmentList(false);
				bFinished = true;
			}
			else {
				//여기서 전시물의 사용을 중지 혹은 인벤토리에 저장처리
				if(eq.type == Equipment.Type.Decomposer || eq.type == Equipment.Type.Transformer) {
					eqs.stopOperating();
				}
				else if(eq.isRack()) {
					Rack rack = eq as Rack;
					List<Item> items = rack.getItems();
					float delta = 0;
					// Every item on a rack is dropped at the rack's original position, each 0.1
					// later than the one before it (0, 0.1, 0.2, ...).
					foreach(Item it in items) {
						dropItem(it, eqs.getOrgPos(), Vector2.zero, delta);
						delta += 0.1f;
					}
				}
				else if(eq.isDecoration()) {
					DecorationSprite ds = eqs as DecorationSprite;
                    setupDecoration(ds, false);
				}

				// Any crafting panel keyed by this equipment's guid is removed together with it.
				hideCraftingItemPanel(eq.guid);
				
				eq.bStashed = true;
				eq.presentedSpriteObj = null;
				
				eq.reset();

				// The sprite leaves the placed list before it is destroyed, so no later query
				// returns a destroyed object. The redrawn stash builds a fresh sprite from the
				// data.
				equipments.Remove(eqs);
				Destroy (eqs.gameObject);
				
				//마지막에 추가된 처리를 위해.
				GameData.instance.moveEquipmentToTail(eq);
				
				showStashEquipmentList(false);
				bFinished = true;
			}
		}
		else if(MyUtils.isPosInsideArea(bottomPos, gridArea)) {
			// Grid drop: the old cells are freed and the axis recomputed, and the sprite snaps
			// into place only when the whole footprint is claimed.
			clearOccupiedGrids(eqs);
			initEquipmentFirstAxis(eqs);
			
			int occupiedCount = setOccupiedGrids(eqs);
			if(occupiedCount == eqs.dataobj.getOccupiedCount()) {
				Vector2 gridOffset = getGridAreaOrigin();
				
				int row = eqs.dataobj.occupyRow;
				int col = eqs.dataobj.occupyCol;

				// The snap position is the grid origin plus the first cell, plus half the
				// footprint. With GRID_SIZE g, axis (2,3), occupyRow 1 and occupyCol 2, it is
				// origin + (2g,3g) + (g,0.5g) = origin + (3g,3.5g). occupyCol widens x and
				// occupyRow raises y.
				int first_row = (int)(eqs.firstOccupiedAxis.x);
				int first_col = (int)(eqs.firstOccupiedAxis.y);
				Vector2 pos = gridOffset + new Vector2(first_row * GRID_SIZE, first_col * GRID_SIZE);
				
				float center_width = col * GRID_SIZE / 2f;
				float center_height = row * GRID_SIZE / 2f;
				pos += new Vector2(center_width, center_height);
				
				eqs.setPosition(pos);

				if(eq.bStashed) {
					eq.bStashed = false;
					eq.presentedSpriteObj = eqs;

					eqs.transform.SetParent (objectLayer);

					// The sprite must leave stashEquipments before showStashEquipmentList runs,
					// because that call destroys every sprite still in the list, which would
					// include this one just placed.
					stashEquipments.Remove(eqs);
					equipments.Add (eqs);
					
					showStashEquipmentList(false);
				}
				
				// A placed decoration applies its effect to the grids, and a chest refreshes its
				// display.
				if(eq.isDecoration()) {
					DecorationSprite ds = eqs as DecorationSprite;
            		setupDecoration(ds, true);
				}
				else if(eq.isChest()) {
					eqs.updateDisplay();
				}
				
				bFinished = true;
			}
		}
		
		// The stash scroller is enabled again after every drop, whether the drop was taken or not.
		GameObject displayPanel = stashArea.transform.Find("Display Panel").gameObject;
		Scrollable scrollable = displayPanel.GetComponent<Scrollable>();
		if(scrollable != null) {
			scrollable.enable();
		}

		// While the tutorial is on, each drop checks whether both a weapon rack and a checkout
		// counter are placed. Once both are, the indicators are cleared and tutorial step 21 is
		// shown.
		if(bTutorialEnabled) {
			bool bHasWeaponGridEquipment = false;
			bool bHasCounterEquipment = false;
			foreach(EquipmentSprite eqs2 in equipments) {
				if(eqs2.dataobj.type == Equipment.Type.WeaponRack) {
					bHasWeaponGridEquipment = true;
				}
				else if(eqs2.dataobj.type == Equipment.Type.CheckoutCounter) {
					bHasCounterEquipment = true;
				}
			}
			if(bHasWeaponGridEquipment && bHasCounterEquipment) {
				clearIndicators();
				showTutorial(21);
			}
		}
		
		return bFinished;
	}

	void onRevertEquipment(EquipmentSprite eqs) {
		clearOccupiedGrids(eqs);
	}
	
	void didRevertEquipment(EquipmentSprite eqs) {
		// Reclaims the cells that onRevertEquipment released, at the sprite's restored position.
		initEquipmentFirstAxis(eqs);
		setOccupiedGrids(eqs);

        if (eqs.isDecoration()) {
            DecorationSprite ds = eqs as DecorationSprite;
            // A reverted decoration gets its effect back only if it is not stashed.
            bool bActive = !(eqs.dataobj.bStashed);
            setupDecoration(ds, bActive);
        }
	}
	
	/// <summary>
	/// Rebuilds every placed sprite from GameData. Old sprites are destroyed and the list cleared
	/// first, so a call never leaves duplicates. Every rack gets makeAllItemsAppeared, stashed or
	/// not, but only unstashed equipment gets a sprite.
	/// </summary>
	void showEquipments() {
		foreach(EquipmentSprite eqs in equipments) {
			Destroy(eqs.gameObject);
		}
		equipments.Clear();
		
		List<Equipment> list = GameData.instance.getEquipments(Equipment.Type.Unknown);
		foreach(Equipment eq in list) {
			if(eq.isRack()) {
				Rack rack = eq as Rack;
				rack.makeAllItemsAppeared();
			}
			
				if(!eq.bStashed) {
					EquipmentSprite eqs = EquipmentSprite.getInstance(eq);
					if(eqs != null) {
						eqs.transform.SetParent (objectLayer);
						eqs.initPosition();
						
						eqs.initSortingOrder(0);

						eqs.isAbleToDragCB = isAbleToDragEquipment;
						eqs.notifyDraggingCB = setDraggingObject;
						eqs.onDraggingCB = onDraggingEquipment;
						eqs.onDragBeginCB = onDragBeginEquipment;
						eqs.onPutCB = onPutEquipment;
						eqs.onRevertCB = onRevertEquipment;
						eqs.didRevertCB = didRevertEquipment;
						eqs.gameScene = this;
                    
						eqs.updateDisplay();

                        equipments.Add(eqs);

						// This link is what getChests and getRacks follow to get from data back to
						// a sprite.
						eq.presentedSpriteObj = eqs;
					}
					else {
						logError ("eqs is null!");
					}
				}
		}
	}
	
	/// <summary>
	/// Places the stash strip with its top edge at the top of the world. With worldSize.y 10 and a
	/// background height of 2, y = 5 - 0 - 1 = 4. The area is active only while the background is
	/// measured, and is hidden again afterwards.
	/// </summary>
	void initStashArea() {
		stashArea.SetActive(true);
		
		float ratio = MyUtils.getPixelRatio();
		
		Vector2 titleSize = MyUtils.getBoundarySize(playerInfoPanel);
		float statusPanelHeight = titleSize.y;
		float sideMargin = 0;
		Transform backPanel = stashArea.transform.Find ("Background");
		Vector2 backPanelSize = MyUtils.getBoundarySize(backPanel);
		float stashAreaHeight = backPanelSize.y;
		float stashYPos = (worldSize.y / 2) - sideMargin - (stashAreaHeight / 2);
		stashArea.transform.position = new Vector2(0, stashYPos);
		
		stashArea.SetActive(false);
		
		Transform stashTitle = stashArea.transform.Find ("Title");
		MyUtils.changeText(stashTitle, MyUtils.getString("S_STASH", new object[]{}));

		Vector3 pos = stashTitle.transform.localPosition;
		pos.x = -worldSize.x/2;
		stashTitle.transform.localPosition = pos;
		
		AutoFollowCamera afc = stashArea.GetComponent<AutoFollowCamera>();
		// The camera follower keeps the same vertical offset, so the strip stays in that spot as
		// the camera moves.
		afc.offset = new Vector2(0, stashYPos);
		
		// The background, foreground and display panel are stretched to the full world width along
		// x only.
		foreach (Transform trans in stashArea.transform) {
			if(trans.name.CompareTo("Background") == 0 || trans.name.CompareTo("Foreground") == 0 || trans.name.CompareTo("Display Panel") == 0) {
				trans.localScale = new Vector2(worldSize.x, trans.localScale.y);
			}
		}
		
		Transform shiftLeftButton = stashArea.transform.Find("Shift Left Button");
		MyObject mo = shiftLeftButton.GetComponent<MyObject>();
		mo.onClickCB = doShiftLeftDisplayPanel;
		
		Transform shiftRightButton = stashArea.transform.Find("Shift Right Button");
		mo = shiftRightButton.GetComponent<MyObject>();
		mo.onClickCB = doShiftRightDisplayPanel;
		
		Transform switchDecoEffectButton = stashArea.transform.Find("Switch Decoration Effect Button");
		mo = switchDecoEffectButton.GetComponent<MyObject>();
		mo.onClickCB = doSwitchViewDecorationEffect;
		
		GameObject switchDecoEffectButtonFg = switchDecoEffectButton.transform.Find("Sprite").gameObject;
		updateSwitchDecorationEffectButton(false);
		
		Transform setDesignButton = stashArea.transform.Find("Design Button");
		mo = setDesignButton.GetComponent<MyObject>();
		mo.onClickCB = doDesignShop;
		
		GameObject setDesignButtonSprite = setDesignButton.transform.Find("Sprite").gameObject;
		
		Transform doneButton = stashArea.transform.Find("Done Button");
		mo = doneButton.GetComponent<MyObject>();
		mo.onClickCB = doSwitchEditMode;
		
		pos = doneButton.transform.localPosition;
		// The Done button sits one GRID_SIZE in from the right edge, and the title starts at the
		// left edge.
		pos.x = worldSize.x/2 - GRID_SIZE;
		doneButton.transform.localPosition = pos;
	}
	
	/// <summary>
	/// Always destroys the current stash sprites first. When the user preference turns the stash
	/// display off, the strip is left empty.
	/// </summary>
	void showStashEquipmentList(bool bResetOffset = false) {
		hideStashEquipments ();
		
		if(UserPref.getDisplayStashEquipments() == false) {
			return;
		}
		
		GameObject displayPanel = stashArea.transform.Find("Display Panel").gameObject;
		Scrollable scrollable = displayPanel.GetComponent<Scrollable>();
		scrollable.onShift = onShiftStashArea;
		if(bResetOffset) {
			scrollable.resetOverallDiffPos();
		}
		
		// Layout starts again from the panel's left edge. The panel is moved to the scroller's
		// accumulated offset, so the scroll position survives a rebuild unless bResetOffset clears
		// it.
		totalStashEquipmentWidth = 0;

		float offset = scrollable.getOverallDiffPos().x;
		Vector3 pos = displayPanel.transform.localPosition;
		pos.x = offset;
		displayPanel.transform.localPosition = pos;
		            
		List<Equipment> list = GameData.instance.getStashEquipments();
		foreach(Equipment eq in list) {
			showStashEquipment(eq);
		}
	}
	
	/// <summary>
	/// Adds one stash sprite to the right of those already laid out. The sprite class is chosen by
	/// kind: rack, decoration or plain equipment. A null eq adds nothing and only resets the
	/// scroller to the current width and shifts it by zero.
	/// </summary>
	void showStashEquipment(Equipment eq) {
        GameObject displayPanel = stashArea.transform.Find("Display Panel").gameObject;
        Vector2 area = MyUtils.getBoundarySize(displayPanel);
        float xMargin = 0.1f;
        
        Scrollable scrollable = displayPanel.GetComponent<Scrollable>();
        if (eq != null) {
            EquipmentSprite eqs = null;
            if (eq.isRack()) {
                Rack rack = eq as Rack;
                eqs = RackSprite.getInstance(rack);
            }
			else if(eq.isDecoration()) {
				Decoration deco = eq as Decoration;
				eqs = DecorationSprite.getInstance(deco);
			}
			else {
				eqs = EquipmentSprite.getInstance(eq);
			}
			
			eqs.transform.SetParent(displayPanel.transform);
			
			float sizeX = 0.283f;
			// Dividing by the panel's scale makes the product with that scale 0.283 on each axis,
			// which undoes the stretch applied in initStashArea.
			float scaleX = sizeX / displayPanel.transform.localScale.x;

			float sizeY = 0.283f;
			float scaleY = sizeY / displayPanel.transform.localScale.y;
	
			eqs.transform.localScale = new Vector2(scaleX, scaleY);
			
			eqs.isAbleToDragCB = isAbleToDragEquipment;
			eqs.notifyDraggingCB = setDraggingObject;
			eqs.onDraggingCB = onDraggingEquipment;
			eqs.onDragBeginCB = onDragBeginEquipment;
			eqs.onPutCB = onPutEquipment;
			eqs.onRevertCB = onRevertEquipment;
			eqs.didRevertCB = didRevertEquipment;
			eqs.gameScene = this;

			eqs.makeDraggable();
			
			Vector2 objArea = MyUtils.getBoundarySize(eqs);
			// Sprites are bottom-aligned and packed left to right. With a margin of 0.1, a first
			// item 0.5 wide has its centre at left edge + 0.35, and the width total becomes 0.5 +
			// 0.2 = 0.7. A second item 0.4 wide then sits at left edge + 0.2 + 0.1 + 0.7 = left
			// edge + 1.0.
			float posX = displayPanel.transform.position.x - (area.x/2) + (objArea.x/2) + xMargin + (totalStashEquipmentWidth);
			float posY = displayPanel.transform.position.y - (area.y/2) + (objArea.y/2);
			eqs.transform.position = new Vector2(posX, posY);

			totalStashEquipmentWidth += (objArea.x) + (xMargin * 2);
			
			float range = worldSize.x * 1.5f;
			// Sprites more than 1.5 world widths from centre are deactivated. onShiftStashArea
			// checks this again on every scroll.
			bool bActive = posX > -range && posX < range;
			eqs.gameObject.SetActive(bActive);
            
			// The sprite draws one order above the panel background, and its children draw two
			// above it.
			int backgroundOrder = MyUtils.getSortingOrder(displayPanel);
			MyUtils.setSortingOrder(eqs, backgroundOrder + 1);
			
			foreach(Transform child in eqs.transform) {
				MyUtils.setSortingOrder(child.gameObject, backgroundOrder + 2);
			}

			stashEquipments.Add(eqs);

			// The scroller's content width is updated after each add, so scrolling can reach the
			// newest sprite.
			scrollable.reset(totalStashEquipmentWidth, 0);
		}
		else {
			scrollable.reset(totalStashEquipmentWidth, 0);
			scrollable.shift(Vector2.zero, false);
		}
	}
		
	void onShiftStashArea(Vector2 distance) {
		float range = worldSize.x * 1.5f;
		foreach(EquipmentSprite eqs in stashEquipments) {
			float posX = eqs.transform.position.x;
			bool bActive = posX > -range && posX < range;
			eqs.gameObject.SetActive(bActive);
		}
	}

	void hideStashEquipments() {
		foreach(EquipmentSprite eqs in stashEquipments) {
			Destroy(eqs.gameObject);
		}
		stashEquipments.Clear ();
	}
	
	public EquipmentSprite getStashEquipment(int index) {
		// Returns null when index is at or past the count.
		if(stashEquipments.Count > index) {
			return stashEquipments[index];
		}
		return null;
	}

	public EquipmentSprite getTargetEquipmentSprite(Equipment.Type eqType) {
		List<EquipmentSprite> list = getEquipmentSprites(eqType);
		if(list != null && list.Count > 0) {
			return list[0];
		}
		return null;
	}

	/// <summary>
	/// Equipment.Type.Unknown means no type filter. With bAvailable set, only sprites with no
	/// occupiedMonster are kept. The result follows the order of equipments and may be empty, but
	/// it is never null.
	/// </summary>
	public List<EquipmentSprite> getEquipmentSprites(Equipment.Type aType = Equipment.Type.Unknown, bool bAvailable = false) {
		List<EquipmentSprite> ret = new List<EquipmentSprite>();

		foreach(EquipmentSprite eqs in equipments) {
			if(aType == Equipment.Type.Unknown ||
				(aType != Equipment.Type.Unknown && aType == eqs.dataobj.type)) {

				if(!bAvailable ||
					(bAvailable && eqs.occupiedMonster == null)) {
					ret.Add(eqs);
				}
			}
		}

		return ret;
	}

	/// <summary>
	/// Chests that GameData returns without a presented sprite, such as stashed ones, are skipped.
	/// </summary>
	public List<RackSprite> getChests(bool bCheckCapable = false) {
		List<RackSprite> ret = new List<RackSprite>();
		List<Rack> eqList = GameData.instance.getChests(true, bCheckCapable);
		foreach(Rack eq in eqList) {
			EquipmentSprite eqs = eq.presentedSpriteObj;
			if(eqs != null) {
				RackSprite rs = eqs.GetComponent<RackSprite>();
				ret.Add(rs);
			}
		}
		return ret;
	}

	public RackSprite getASuitableChest(Item refItem) {
		Rack rack = GameData.instance.getASuitableChest(refItem);
		if(rack != null) {
			return findRackSpriteByData(rack);
		}
		return null;
	}

	public List<DecorationSprite> getDecorations() {
		List<DecorationSprite> ret = new List<DecorationSprite>();
		foreach(EquipmentSprite eqs in equipments) {
			if(eqs.isDecoration()) {
				DecorationSprite ds = eqs as DecorationSprite;
				if(ds != null) {
					ret.Add (ds);
				}
                else {
                    // Logs a warning when a sprite reports itself as a decoration but is not a
                    // DecorationSprite; such a sprite is left out.
                    logWarning("ds is null!");
                }
			}
		}
		return ret;
	}

	public List<RackSprite> getRacks(Item.Kind targetKind = Item.Kind.Unknown, bool bCheckCapable = false) {
        List<RackSprite> ret = new List<RackSprite>();
		List<Rack> rackList = GameData.instance.getRacks(targetKind, true, bCheckCapable);
		foreach(Rack rack in rackList) {
			EquipmentSprite eqs = rack.presentedSpriteObj;
			if(eqs != null) {
				RackSprite rs = eqs.GetComponent<RackSprite>();
				ret.Add(rs);
			}
		}
        return ret;
    }

    public RackSprite getASuitableRack(Item refItem) {
        if (refItem != null) {
            Rack rack = GameData.instance.getASuitableRack(refItem);
            if (rack != null) {
                return findRackSpriteByData(rack);
            }
        }
        return null;
    }

	public RackSprite getARandomRack(Item.Kind targetKind = Item.Kind.Unknown, bool bCheckCapable = false) {
		List<RackSprite> list = getRacks(targetKind, bCheckCapable);
		if(list.Count > 0) {
			// randomInt(list.Count) is used here as an index into the list.
			int rand = MyUtils.randomInt(list.Count);
			return (RackSprite)list[rand];
		}
		return null;
	}

	public List<EquipmentSprite> getCheckoutCounters() {
		return getEquipmentSprites(Equipment.Type.CheckoutCounter);
	}

	/// <summary>
	/// The result is never below 1. Counter factors of 0.8 and 1.3 give 1.3, a single counter at
	/// 0.8 gives 1, and no counters at all give 1.
	/// </summary>
	public float getHighestSellingFactor() {
        float max = 1f;

		List<EquipmentSprite> tmps = instance.getCheckoutCounters();
		foreach(EquipmentSprite tmp in tmps) {
			float curr = tmp.dataobj.getSellingFactor();
			if(curr > max) {
				max = curr;
			}
		}
		return max;
	}

	public EquipmentSprite getATransformer() {
		List<EquipmentSprite> list = getEquipmentSprites(Equipment.Type.Transformer);
		if(list.Count > 0) {
			int rand = MyUtils.randomInt(list.Count);
			return list[rand];
		}
		return null;
	}

	public void checkEdgeGrids(EquipmentSprite eqs) {
	}

	public void clearAllCraftingItemPanels() {
		foreach(GameObject panel in craftingItemPanelList) {
			Destroy(panel);
		}
		craftingItemPanelList.Clear();
	}

	/// <summary>
	/// Panels are matched by the custStr that showCraftingItemPanel sets to refId, and the first
	/// match wins.
	/// </summary>
	public GameObject getCraftingItemPanel(string refId) {
		foreach(GameObject panel in craftingItemPanelList) {
			MyObject mo = panel.GetComponent<MyObject>();
			if(mo.custStr.CompareTo(refId) == 0) {
				return panel;
			}
		}
		return null;
	}

	public GameObject showCraftingItemPanel(ItemMakerSprite maker) {
		Item it = maker.dataobj.buildingItem;
		string refId = maker.dataobj.guid;

		Vector2 pos = maker.getCenterBottomPos();
		// The panel is drawn at a fixed height of 2.15 below the maker's horizontal centre, 200
		// sorting orders above the maker.
		pos.y = 2.15f;

        int backgroundOrder = maker.getSortingOrder() + 200;

        return showCraftingItemPanel(it, pos, refId, Const.CraftingItemType.BuildingItem, backgroundOrder);
    }

	public GameObject showCraftingItemPanel(Item it, Vector2 pos, string refId, Const.CraftingItemType cType, GameObject refObj) {
		// Without refObj, z stays 0. That still counts as an explicit order in the overload below,
		// since it is above the -99999 sentinel.
		int z = 0;
		if(refObj != null) {
			MyObject mo = refObj.GetComponent<MyObject>();
			if(mo != null) {
				z = mo.getSortingOrder() + 1;
			}
			else {
				z = MyUtils.getSortingOrder(refObj) + 1;
			}
		}
		return showCraftingItemPanel(it, pos, refId, cType, z);
	}
	
    /// <summary>
    /// A panel is reused for the same refId, so each id has at most one panel. -99999 means no
    /// order was given; in that case the panel's own initSortingOrder(0) sets the base, and
    /// otherwise the panel goes at z+1 and its item sprite at z+2.
    /// </summary>
    public GameObject showCraftingItemPanel(Item it, Vector2 pos, string refId, Const.CraftingItemType cType, int z = -99999) {
		GameObject clone = getCraftingItemPanel(refId);
		if(clone == null) {
			clone = Instantiate(craftingItemPanel) as GameObject;
			craftingItemPanelList.Add(clone);
		}

		clone.transform.SetParent (objectLayer);

		clone.SetActive(true);
        Transform ctrans = clone.transform;

		MyObject mo = clone.GetComponent<MyObject>();
		mo.custStr = refId;
		mo.custValue = (int)cType;
		
        Sprite itemSprite = it.getSprite();
        GameObject itemSpriteObj = clone.transform.Find("Item Sprite").gameObject;
		MyUtils.changeSprite(itemSpriteObj, itemSprite);
        
		float ratio = it.getDisplayScale();
        ctrans.position = pos;
        ctrans.localScale = new Vector2(ratio, ratio);

		if(z > -99999) {
			MyUtils.setSortingOrder(clone, z + 1);

			MyUtils.setSortingOrder(itemSpriteObj, z + 2);
		}
		else {
			z = mo.initSortingOrder(0);

			MyUtils.setSortingOrder(itemSpriteObj, z + 1);
		}

		return clone;
	}
	
	public GameObject updateCraftingItemPanelWithPercent(string refId, float percent) {
		GameObject panel = getCraftingItemPanel(refId);
		if(panel != null) {
			SpriteMask sm = panel.GetComponent<SpriteMask>();
			if(sm != null) {
				// The mask width stays 1 and its height becomes percent, so 0.5 shows half of the
				// item.
				sm.size = new Vector2(1f, percent);
				sm.updateSprites();
			}
			else {
				MyUtils.logWarning("cannot find SpriteMask component!!");
			}
		}
		else {
			logWarning("cannot get crafting item panel.");
		}
		return panel;
	}
	
	/// <summary>
	/// Returns whether a panel existed. The panel leaves the list before it is destroyed, so later
	/// lookups cannot return it.
	/// </summary>
	public bool hideCraftingItemPanel(string refId) {
		GameObject panel = getCraftingItemPanel (refId);
		if(panel != null) {
			craftingItemPanelList.Remove (panel);
			Destroy (panel);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Timeline: a 0.3-second fade-in, then after 1 second a 0.5-second scale and move to endPos.
	/// On arrival, a 0.5-second fade-out starts and the object is destroyed when it ends. The
	/// callback runs at arrival, not at destruction, so the returned object lives for about 2
	/// seconds.
	/// </summary>
	public GameObject showFlyingCraftedItem(Sprite sprite, bool bEpic, Vector2 startPos, Vector2 endPos, float startScale, float endScale, MyUtils.MyCallback callback = null) {
		GameObject gobj = Instantiate(finishedItemPanel) as GameObject;
		gobj.transform.SetParent (objectLayer);
		gobj.SetActive(true);
		Transform t = gobj.transform;

		t.localScale = new Vector2(startScale, startScale);
		t.position = startPos;
		
		//바깥쪽 halo 처리.
		if(bEpic) {
			// Epic items use the large halo sprite and animator on the outer object, around the
			// item sprite.
			Sprite tmp = MyUtils.getSpriteFromSheet("halo_big_1", "anim_atlas");
			MyUtils.changeSprite(gobj, tmp);
			MyUtils.changeAnimator(gobj, "halo_big-anim");
		}

		GameObject spriteObj = gobj.transform.Find ("Item Sprite").gameObject;
		MyUtils.changeSprite(spriteObj, sprite);
		
		MyUtils.setOpacity(spriteObj, 0);
		MyUtils.setOpacity(gobj, 0);
		
		Fade.In(spriteObj, 0.3f);
		Fade.In(gobj, 0.3f);
		
		float waitTime = 1f;
		
		MyUtils.delayProcess(waitTime, delegate() {
			float duration = 0.5f;
			
			t.DOScale(new Vector2(endScale, endScale), duration);
			t.DOMove(endPos, duration).OnComplete(delegate {
				Fade.Out(spriteObj, duration);
				Fade.Out(gobj, duration, delegate {
					Destroy(gobj);
				});
				if(callback != null) {
					callback();
				}
			});
		});
		
		gobj.SetActive(true);
		
		return gobj;
	}

	/// <summary>
	/// Finishes an enchant. The owner must first have enough money; only then are materials
	/// checked. For example, a cost of 50 with 40 in hand alerts that the monster cannot afford it
	/// and charges nothing. On success, the monster pays the cost in money and tmpMoney, the player
	/// gains the same amount, and materials are used up. Except when the item or owner is null, the
	/// monster sprite is told the result either way.
	/// </summary>
	public bool onFinishEnchatingItem(Item item, EquipmentSprite operatingEqs, ItemAttr.Type attrType) {
		log ("onFinishEnchatingItem... item: "+item);
		if(item == null || item.owner == null) {
			logWarning("item or owner is null!");
			SoundManager.playError();
			return false;
		}
		bool bFinished = false;
		Monster m = item.owner;
		
		bool bEnoughInventoryMaterial = false;
		
		int moneyNeeds = item.getEnchantCost(attrType);
		ItemMaterial.Type reqMaterialType = ItemAttr.getRequiredMaterialType(attrType);
		int materialNeeds = item.getEnchantMaterialNumber(attrType);
		
		if(m.money >= moneyNeeds) {
			int matNum = GameData.instance.getMaterialNumber(reqMaterialType);
			if(matNum >= materialNeeds) {
				bEnoughInventoryMaterial = true;
			}
			else {
				alert ("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
				SoundManager.playError();
			}
		}
		else {
			alert ("S_ALERT_MONSTER_CANNOT_AFFORD");
			SoundManager.playError();
		}
		
		if(bEnoughInventoryMaterial) {
			item.feedNewAttr(attrType);
			
			item.owner.feedAttr();
			GameData.instance.decreaseMaterial(reqMaterialType, materialNeeds);
			m.decreaseMoney (moneyNeeds, false);
			m.tmpMoney -= moneyNeeds;
			increaseMoney(moneyNeeds);

			int expPointForPlayer = item.getEnchantedExp();
			player.increaseExp(expPointForPlayer, false);
			
			// The animations start at the operating equipment, or at the world origin when there
			// is none. Money appears 0.5 above the materials.
			Vector2 startPos = Vector2.zero;
			if(operatingEqs != null) {
				startPos = (Vector2)operatingEqs.transform.position;
			}

			List<ItemMaterial.Type> reqMaterialTypes = new List<ItemMaterial.Type>();
			reqMaterialTypes.Add(reqMaterialType);
			showFlyingMaterials(reqMaterialTypes, startPos, 0.5f);
			
			startPos.y += 0.5f;
			showFlyingGainedMoney(moneyNeeds, startPos);
			
			SoundManager.play("upgrade_item");
			
			if(operatingEqs != null) {
				// The money is also counted as income for the equipment that did the enchant.
				operatingEqs.dataobj.income += moneyNeeds;
			}
			
			GameData.instance.increaseTotalEnchantCount();
			GameData.instance.increaseTotalEarnedMoney(moneyNeeds);
			updatePrizeCupDisplay();
			
			bFinished = true;
		}
		
		MonsterSprite ms = findMonsterSpriteByData(m);
		if(ms != null) {
			ms.notifyEquipmentActionDone(bFinished);
		}
		
		return bFinished;
	}
}
