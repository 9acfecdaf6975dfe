/*
 * Spawns customer monster sprites into the shop, either from saved data or by picking an
 * unpresented VIP or rolling new random customer data with random equipment, and keeps them in the
 * monsters list for lookup, click handling and removal. Clicks on monsters are routed by pause and
 * tutorial state. Other methods refresh shop colours and show depository and item maker parts by
 * level. The grid area keeps a string matrix of cell owners ("x" for blocked land), a texture that
 * mirrors it in colour, and a matrix of decoration effect points with cached text meshes.
 * initOccupiedGrids must run initGridArea before equipment cells are marked.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

public partial class GameScene : MyScene
{   
	/// <summary>
	/// With null data, this picks or creates customer data and decides its speed, customer type and
	/// direction. With data passed in, as initMonsters does for saved monsters, those decisions are
	/// skipped and only the sprite is built. Returns null when there is no data or the prefab fails
	/// to load.
	/// </summary>
	public MonsterSprite generateMonster(Monster data = null) {
		if (data == null) {
			// choose a customer for VIP data & new monster
			var VIPList = GameData.instance.getCustomers(); 
			// Only customers that are not already presented, not employees and not traveling can
			// be picked, so a VIP already in the shop is never spawned a second time.
			var unpresentedVIPList = new List<Monster>();
			foreach(Monster m in VIPList) { 
				if (!m.bPresented && !m.bEmployee && !m.bTraveling) {
					unpresentedVIPList.Add(m);
				}
			}

			// The chance is rolled first. Even when it succeeds, an empty eligible list falls back
			// to random data.
			if (MyUtils.chance(GENERATE_MONSTER_FROM_VIP_CHANCE) && unpresentedVIPList.Count > 0) {
				int index = MyUtils.randomInt(unpresentedVIPList.Count);
				data = unpresentedVIPList[index];
			}
			else {
				// generate an customer data by random
				data = GameManager.createNewMonsterData(3);

				#region generate weapon & armors
				if (MyUtils.chance(NEW_MONSTER_EQUIP_ITEM_CHANCE))
				{
					// Integer division scales the item level with the monster level, e.g. level 25
					// gives 2 plus the random bonus. The clamp to 1 gives monsters below level 10
					// a valid item level.
					int lvl = data.level/10 + MyUtils.randomInt(2);
					if (lvl < 1) lvl = 1;

					Weapon.Type type = data.dreamWeapon;
					Weapon weapon = Weapon.getInstance(type, lvl, Item.Quality.Unknown, true);
					if (MyUtils.chance(50)) { // 50% chances to damage weapon
						// Damage is subtracted from max durability, e.g. max 100 and a roll of 30
						// leaves durability 70.
						weapon.durability = weapon.maxDurability - MyUtils.randomInt(weapon.maxDurability);
					}
					data.feedItem(weapon);
					weapon.affectMonster(data);
				}
					
				// The loop index is cast straight to Armor.Type, so types 1 through 8 are each
				// rolled independently and type 0 is never produced. The end index is exclusive.
				const int ARMOR_BEGIN_INDEX = 1;
				const int ARMOR_END_INDEX = 9;
				for (int index = ARMOR_BEGIN_INDEX; index < ARMOR_END_INDEX; ++index)
				{
					if (MyUtils.chance(NEW_MONSTER_EQUIP_ITEM_CHANCE))
					{
						int lvl2 = data.level/10 + MyUtils.randomInt(2);
						if (lvl2 < 1) lvl2 = 1;
						Armor.Type aType = (Armor.Type)(index);
						Armor armor = Armor.getInstance(aType, lvl2, Item.Quality.Unknown, true);
						if (MyUtils.chance(50)) { // 50% chances to damage armor
							armor.durability = armor.maxDurability - MyUtils.randomInt(armor.maxDurability);
						}
						data.feedItem(armor);
						armor.affectMonster(data);
					}
				}
				#endregion

			}
			// Guards against createNewMonsterData returning null. The three decisions run only for
			// data chosen here; passed-in data keeps its saved values.
			if (data != null) {
				data.decideSpeedInShop();
				data.decideCustomerType();
				data.decideDirection();
			}
		}

		if (data != null) { 
			// The prefab is loaded from Resources on every spawn.
			GameObject prefabMonster = Resources.Load("Prefabs/Monster", typeof(GameObject)) as GameObject;
			if (prefabMonster != null) {
				GameObject newMonster = Instantiate(prefabMonster, Vector3.zero, Quaternion.identity) as GameObject;
				newMonster.transform.SetParent(monsterLayer);
				newMonster.name = data.type.ToString();

				MonsterSprite ms = newMonster.GetComponent<MonsterSprite>();
				ms.setScene(this);
				ms.initWithData(data);
				// Removal and click callbacks point back into this scene, so a sprite's own
				// removal goes through removeMonster and resets its data.
				assignMonsterWithCallbacks(ms);
				
				// add monster sprite into array
				monsters.Add(ms);

				// by default, customers will push with corresponding speed
				data.resetForInShop();
				ms.bShouldThink = true;
				data.bPresented = true;

				#region random init position
				// A monster facing right spawns in the left area and one facing left spawns in the
				// right area.
				GameObject spawnArea = (ms.dataobj.bDirectionRight) ? leftSpawnArea : rightSpawnArea;
				Vector2 randomPos = MyUtils.getRandomPosWithin( 
					spawnArea
					, 0f 
					); 
				ms.setFootPos(randomPos);
				ms.initSortingOrder(0); 
				#endregion

				ms.showSign();
				// Thief behaviour is started only for a thief whose status is already Leaving.
				if (ms.dataobj.isThief() && ms.dataobj.status == Monster.Status.Leaving) {
					ms.becomeThief();
				}
				if (ms.dataobj.isPissedCustomer()) {
					ms.becomePissedCustomer();
				}

				// must be after the initialization above
				ms.onArriveCB = onMonsterArrived; 
				ms.activate();

				// for locking the tutorial 
				if (data.customerType == Monster.CustomerType.Richman) {
					if (shouldShowRichmanTutorial()) {
						TempData.instance.focusedMonster = ms;
						data.bRush = false;
						ms.initWalkSpeed();
					}
				}
				else if (data.customerType == Monster.CustomerType.Pissed) {
					if (shouldShowPissedCustomerTutorial()) {
						TempData.instance.focusedMonster = ms;
						data.bRush = false;
						ms.initWalkSpeed();
					}
				}

				return ms;

			}
			else {
				MyUtils.logWarning("cannot get the monster prefab!");
			}
		}
		else {
			MyUtils.logWarning("there is no monster data!");
		}

		return null;
	}

	void onMonsterArrived(MonsterSprite m) {
	}
	
	// find the monster which is the employee
	public MonsterSprite findMonsterSpriteByEmployee(Employee e) { 
		// Linear search that returns the first sprite whose data links to this employee. A null
		// employee returns null without searching.
		if (e != null) { 
			foreach (MonsterSprite m in monsters) { 
				if (m.dataobj.relatedEmployeeData == e) { 
						return m; 
				} 
			} 
		} 
		return null; 
	}
	/// <summary>
	/// Matches by reference against each sprite's data object. The first match wins and null input
	/// returns null.
	/// </summary>
	public MonsterSprite findMonsterSpriteByData(Monster data) { 
		if (data != null) { 
			foreach (MonsterSprite m in monsters) { 
				if (m.dataobj == data) { 
					return m; 
				} 
			} 
		} 
		return null; 
	}
	/// <summary>
	/// Same reference search over the employee sprites list.
	/// </summary>
	public EmployeeSprite findEmployeeSpriteByData(Employee data) { 
		if (data != null) { 
			foreach (EmployeeSprite m in employees) { 
				if (m.dataobj == data) { 
					return m; 
				} 
			} 
		} 
		return null; 
	}
	public RackSprite findRackSpriteByData(Rack data) {
		// Unlike the searches above, data is dereferenced directly, so it must not be null. A null
		// presentedSpriteObj means the rack has no sprite and null is returned.
		var obj = data.presentedSpriteObj;
		if (obj != null) {
			var rs = obj.GetComponent<RackSprite>();
			return rs;
		}
		return null;	
	}
	public EquipmentSprite findEquipmentSpriteByData(Equipment data) { 
		// Same rule as the rack lookup: data must be non-null, and a missing sprite object returns
		// null.
		var obj = data.presentedSpriteObj;
		if (obj != null) {
			var sprite = obj.GetComponent<EquipmentSprite>();
			return sprite;
		}
		return null;
	}
	
	public void updateShopDesign() {
		// Each colour is read once from GameData. All four wall panels share the wall colour, and
		// the three floor pieces outside the inner floor share the floor colour.
		Color wallColor = GameData.instance.getWallColor();
		Color floorColor = GameData.instance.getFloorColor();
		Color innerFloorColor = GameData.instance.getInnerFloorColor();
		Color doorColor = GameData.instance.getDoorColor();
		Color cabinetColor = GameData.instance.getCabinetColor();
		Color depositoryColor = GameData.instance.getDepositoryColor();		

		updateWallPanelColor(behindWallPanel, wallColor);
		updateWallPanelColor(frontWallPanel, wallColor);
		updateWallPanelColor(verticalWallPanel, wallColor);
		updateWallPanelColor(middleWallPanel, wallColor);

		MyUtils.setColor(floor, floorColor);
		MyUtils.setColor(floorLB, floorColor);
		MyUtils.setColor(floorLT, floorColor);
		MyUtils.setColor(innerFloor, innerFloorColor);

		MyUtils.setColor(doorLeft, doorColor);
		MyUtils.setColor(doorRight, doorColor);

		MyUtils.setColor(cabinetLeft, cabinetColor);
		MyUtils.setColor(cabinetRight, cabinetColor);

		MyUtils.setColor(depository, depositoryColor);
	}
	
	public void updateMonsterListDialogDisplay(bool bImmediately = false) {
		// Only flags the dialog for refresh. It is shown right away only when bImmediately is
		// true.
		monsterListDlg.bUpdateDisplay = true;
		if (bImmediately) {
			monsterListDlg.show(MyDialog.AnimationMode.Slide);
		}
	}
	
	public void updateEmployeeListDialogDisplay() {
		// Blocks are rebuilt only while the dialog is visible. A hidden dialog is left unchanged
		// here.
		if (employeeListDlg.isVisible()) {
			employeeListDlg.updateBlocks();
		}
	}

	public void showEmployeeListDlg() {
		employeeListDlg.show(MyDialog.AnimationMode.Slide);
	}
	public void showEmployeeInfoDlg(Employee e) {
		employeeInfoDlg.show(e);
	}

	public void showChooseModelDialog(Monster m) {
		chooseModelDlg.show(m);
	}
	public void showDesignShopDialog() {
		designShopDlg.show(MyDialog.AnimationMode.Slide);
	}

	public void showMonsterListDialog(MonsterListDialog.Function func) {
		monsterListDlg.setFunction(func);
		monsterListDlg.show(MyDialog.AnimationMode.Slide);

		// In the operating table tutorial, opening the list in Drawing mode queues tutorial step
		// 7502 after a delay given by GRID_SIZE.
		if (func == MonsterListDialog.Function.Drawing && tutorial.isOperatingTableTutorial()) {
			MyUtils.delayProcess(GRID_SIZE, ()=>{
				showTutorial(7502);
			});
		}
	}

	public void hideMonsterListDialog() {
		monsterListDlg.hide(MyDialog.AnimationMode.Unknown);
	}

	public List<MonsterSprite> getMonsters() { return monsters; }
	public MonsterSprite getThiefMonster() {
		foreach (MonsterSprite ms in this.monsters) {
			// Both checks must pass: the data must mark a thief and the sprite must still show its
			// thief icon. The first such sprite wins.
			if (ms.dataobj.isThief() && ms.isThiefIconExist()) {
				return ms;
			}
		}
		return null;
	}
	public MonsterSprite getRichmanMonster() {
		foreach (MonsterSprite ms in this.monsters) {
			if (ms.dataobj.isRichman()) {
				return ms;
			}
		}
		return null;
	}
	public MonsterSprite getPissedMonster() {
		foreach (MonsterSprite ms in this.monsters) {
			if (ms.isPissed()) {
				return ms;
			}
		}
		return null;
	}
	public MonsterSprite getMonster(int index) {
		// Only the upper bound is checked, so index must be non-negative.
		if (index < monsters.Count) {
			return monsters[index];
		}
		return null;
	}

	public void kickMonster(Monster m) {
		// Looks up the sprite through the static instance rather than this. The sprite leaves the
		// list before kickout, and unlike removeMonster its data is not reset and its object is
		// not destroyed here.
		MonsterSprite ms = instance.findMonsterSpriteByData(m);
		if (ms != null) {
			monsters.Remove(ms); 
			ms.kickout();
		}
	}
	public void removeMonster(MonsterSprite ms) {
		removeMonster(ms, true);
	}
	public void removeMonster(MonsterSprite ms, bool bDestroy) {
		// Data is reset before the sprite leaves the list. The GameObject is destroyed only when
		// bDestroy is true; the one-argument overload always passes true.
		ms.dataobj.reset();
		monsters.Remove(ms); 

		if (bDestroy) {
			Destroy(ms.gameObject);
		}
	}
	
	public void updateDepositoryDisplayWithAnimation() {
		// The smoke plays for 3 seconds at 5 sorting layers above the depository. The delayed step
		// destroys it, applies the new level's parts, and then plays the magic animation and
		// sound.
		const float duration = 3f;

		var depositoryPos = (Vector2)depository.transform.position;
		var anim = playRotatingSmokeAnimation((Vector2)depositoryPos, 1f);
		MyUtils.setSortingOrder(anim, MyUtils.getSortingOrder(depository) + 5);

		MyUtils.delayProcess(duration, ()=>{
			Destroy(anim);
			updateDepositoryDisplay();
			playCastMagicAnimation(depository, 1f);
			SoundManager.play("cast_magic_5", 0f, false);
		});
	}
	public void updateDepositoryDisplay() {
		int depositoryLvl = GameData.instance.getToolLevel(BossItem.Type.Depository);

		var locker = depository.transform.Find("Locker").gameObject;
		var bar = depository.transform.Find("Bar").gameObject;
		var password = depository.transform.Find("Password").gameObject;
		var top = depository.transform.Find("Top Panel").gameObject;

		int order = MyUtils.getSortingOrder(depository);
		// Every child is reactivated and raised 2 above the depository first, with Bar placed 1
		// above, so a lower level after a higher one still ends with the right parts.
		foreach (Transform child in depository.transform) {
			MyUtils.setSortingOrder(child.gameObject, order + 2);
			child.gameObject.SetActive(true);
		}
		MyUtils.setSortingOrder(bar, order + 1);

		// Parts are hidden by level threshold. Level 1 hides all four, level 5 shows all, and
		// level 3 shows Locker and Bar but hides Password and Top Panel.
		if (depositoryLvl < 5) {
			top.SetActive(false);
		}
		if (depositoryLvl < 4) {
			password.SetActive(false);
		}
		if (depositoryLvl < 3) {
			bar.SetActive(false);
		}
		if (depositoryLvl < 2) {
			locker.SetActive(false);
		}
	}

	public void updateItemMakerDisplay(ItemMaker maker) { 
		if (maker != null) {
			var makerSprite = getItemMakerSpriteByData(maker);
			updateItemMakerDisplay(makerSprite);
		}
		else {
			logWarning("maker is null!");
		}
	}
	void updateItemMakerDisplay (ItemMakerSprite ims) {
		if (ims.dataobj != null) {
			ItemMaker.Type type = ims.dataobj.type;
			switch (type) {
			case ItemMaker.Type.WeaponMaker:
				updateWeaponMakerDisplay();
				break;
			case ItemMaker.Type.ArmorMaker:
				updateArmorMakerDisplay();
				break;
			case ItemMaker.Type.PotionMaker:
				updatePotionMakerDisplay();
				break;
			}
		}
	}
	void updateWeaponMakerDisplay() {
		// Unlike the depository, parts are only deactivated here and never reactivated. Level 3,
		// for example, keeps chain, tube and fan but hides chimney and meter.
		int level = weaponMaker.dataobj.level;
		
		GameObject chain = weaponMaker.transform.Find("chain").gameObject;
		GameObject tube = weaponMaker.transform.Find("tube").gameObject;
		GameObject fan = weaponMaker.transform.Find("fan").gameObject;
		GameObject chimney = weaponMaker.transform.Find("chimney").gameObject;
		GameObject meter = weaponMaker.transform.Find("meter").gameObject;
		
		int order = MyUtils.getSortingOrder(weaponMaker);
		MyUtils.setSortingOrder(chain, order + 2);
		
		if (level < 5) {
			meter.SetActive(false);
		}
		if (level < 4) {
			chimney.SetActive(false);
		}
		if (level < 3) {
			tube.SetActive(false);
			fan.SetActive(false);
		}
		if (level < 2) {
			chain.SetActive(false);
		}
	}
	
	void updateArmorMakerDisplay() {
		int level = armorMaker.dataobj.level;

		GameObject tools1 = armorMaker.transform.Find("tools 1").gameObject;
		GameObject tools2 = armorMaker.transform.Find("tools 2").gameObject;
		GameObject board = armorMaker.transform.Find("board").gameObject;
		GameObject fin = armorMaker.transform.Find("finished").gameObject;
		
		int order = MyUtils.getSortingOrder(armorMaker);
		// The finished piece sorts one below the maker, while the other parts keep their own
		// order.
		MyUtils.setSortingOrder(fin, order-1);
		
		if (level < 5) {
			fin.SetActive(false);
		}
		if (level < 4) {
			board.SetActive(false);
		}
		if (level < 3) {
			tools2.SetActive(false);
		}
		if (level < 2) {
			tools1.SetActive(false);
		}
	}
	
	void updatePotionMakerDisplay() {
		int level = potionMaker.dataobj.level;
		
		GameObject burner = potionMaker.transform.Find("burner").gameObject;
		GameObject cupboard1 = potionMaker.transform.Find("cupboard 1").gameObject;
		GameObject cupboard2 = potionMaker.transform.Find("cupboard 2").gameObject;
		GameObject bowl = potionMaker.transform.Find("bowl").gameObject;
		GameObject book = potionMaker.transform.Find("book").gameObject;

		int order = MyUtils.getSortingOrder(potionMaker);
		// Burner and bowl are drawn 2 above the maker. Book appears only at level 5 and bowl from
		// level 2.
		MyUtils.setSortingOrder(burner, order + 2);
		MyUtils.setSortingOrder(bowl, order + 2);
		
		if (level < 5) {
			book.SetActive(false);
		}
		if (level < 4) {
			cupboard2.SetActive(false);
		}
		if (level < 3) {
			cupboard1.SetActive(false);
		}
		if (level < 2) {
			bowl.SetActive(false);
		}
	}			

	void initMaker(ItemMakerSprite maker, ItemMaker data)
	{
		// Data is assigned before the click callback is set. When an item is still being built,
		// the crafting panel is restored with the saved percent and lastBuildingItem is set to
		// match it.
		maker.dataobj = data;
		
		MyObject mo = maker.GetComponent<MyObject>();
		mo.onClickCB = onClickMaker;

		if (maker.dataobj.buildingItem != null)
		{
			maker.lastBuildingItem = maker.dataobj.buildingItem;
			showCraftingItemPanel(maker);
			updateCraftingItemPanelWithPercent (data.guid, maker.dataobj.buildingPercent);
		}
	}

	// MonsterSprite clicked!
	void onClickMonster(MyObject myobj)
	{
		MonsterSprite ms = myobj as MonsterSprite;
		if (ms == null) {
			return;
		}

		// All click handling runs inside lock(lockThis). While paused, only the active tutorial's
		// target monster responds, or info dialogs open when no tutorial is showing. While
		// running, the branches are checked in order: answer a question, catch a thief, talk to a
		// pissed customer, wake a sleeping employee, then solicit or recommend.
		lock(lockThis) {
			if (bPaused) {
				if (tutorial.isThiefTutorial()) {
					if (ms.isStealing() && ms.isThiefIconExist()) {
						showTutorial (1004);
						ms.catchedStealing();
					}
				}
				else if (tutorial.isRichmanTutorial()) {
					if (ms.dataobj.isRichman()) {
						showTutorial (1102);
						player.moveToTalk(ms);
					}
				}
				else if (tutorial.isPissedCustomerTutorial()) {
					if (ms.isPissed()) {
						showTutorial (1204);
						player.moveToTalk(ms);
					}
				}
				else if (!isShowingTutorial()) {
					if (ms.isEmployee() && ms.employee.dataobj != null)
					{
						// The employee dialog opens after 0.07 seconds, and only if none of the
						// four other info dialogs became visible in the meantime.
						MyUtils.delayProcess(0.07f, () => {
							if (!monsterInfoDlg.isVisible() && !itemListDlg.isVisible() && !eqInfoDlg.isVisible() && !itemMakerDlg.isVisible()) {
								showEmployeeInfoDlg(ms.employee.dataobj);
							}
						});
					}
					else {
						selectedMonster = ms;
						showMonsterInfo(ms.dataobj); // info of the selected monsterSprite
					}
				}
			}
			// responding a question...
			else if (ms.isWaitingResponse() && player.isActionable)
			{
				// bResponding blocks any further response for 0.03 seconds after one is handled.
				if (!bResponding) {
					bResponding = true;
					ms.onResponse(player);
					MyUtils.delayProcess(0.03f, ()=>{
						bResponding = false;
					});
				}
			}
			// catching a thief...
			else if (ms.isStealing())
			{
				ms.catchedStealing();
				GameData.instance.increaseTotalCatchedThieves();
				updatePrizeCupDisplay();
			}
			else if (ms.isPissed())
			{
				player.moveToTalk(ms);
			}
			else if (ms.isEmployee())
			{
				if (ms.employee.isSleeping())
				{
					player.moveToTalk(ms);
					onGoingToWakeEmployee(ms);
				}
			}
			// recommend or sell to the monster...
			else
			{
				// A passer-by needs bSolicitable and a shopper needs bRecommendable. In any other
				// case the click does nothing.
				bool bActionable = false;
				if (ms.isPassingBy() && bSolicitable) {
					bActionable = true;
				}
				else if (ms.isShopping() && bRecommendable) {
					bActionable = true;
				}
				if (bActionable) {
					player.moveToTalk(ms);
				}
			}
		}
	}

	public void showMonsterHandbookDlg(Monster m) {
		monsterHandbookDlg.show(m, this);
	}
	public void hideMonsterHandbookDlg() {
		monsterHandbookDlg.hide(MyDialog.AnimationMode.Unknown);
	}

	void assignMonsterWithCallbacks(MonsterSprite ms) {
		ms.onRemoveCB = removeMonster;	
		ms.onClickCB = onClickMonster;
	}

	// calculate the sorting order according to the obj position 
	int initSortingOrder(GameObject gobj, int offset = 0) {
		// Delegates to the object's MyObject component. Returns -1 and logs when there is none.
		MyObject mo = gobj.GetComponent<MyObject>();
		if (mo != null) {
			return mo.initSortingOrder( offset );
		}
		MyUtils.log("cannot find MyObject component");
		return -1;
	}

	void initMonsters() {
		// initializing current monsters
		var customerList = GameData.instance.getCustomers();
		
		// Every stored customer gets money and a potion decay check, including customers not
		// currently in the shop.
		foreach (Monster m in customerList) {
			m.generateMoney();
			m.checkPotionsDecayed();
		}
		
		var monsterList = TempData.instance.presentedMonsters;
		foreach (Monster m in monsterList) {
			// tmpMoney is saved before generateMonster and restored after loadPositionInShop, so
			// whatever value those calls leave is replaced with the saved one.
			int savedMoney = m.tmpMoney;
			MonsterSprite ms = generateMonster(m);
			if (ms != null) { 
				ms.loadPositionInShop();
				m.tmpMoney = savedMoney;

				// adjust employee monsters
				if (ms.dataobj.bEmployee && ms.dataobj.relatedEmployeeData != null) {
					// The sprite is deactivated while setAsEmployee turns it into an employee,
					// then activated again.
					ms.deactivate();
					setAsEmployee(ms, ms.dataobj.relatedEmployeeData);
					ms.activate();
				}

				if (ms.dataobj.bTraveling) {
					ms.forceLeaving();
				}
			}
		}
	}

	// called inmediately after the shop initialization
	void showItems() {
		// Only equipment that also carries a RackSprite component is refreshed.
		foreach (EquipmentSprite es in equipments) {
			var rs = es.GetComponent<RackSprite>();
			if (rs != null) {
				rs.updateDisplay();
			}
		}
	}
	public void updateRackByItem(Item item) {
		// Both the item and its rack must be non-null, and the rack must have a sprite.
		if (item != null && item.rack != null) {
			var rs = findRackSpriteByData(item.rack);
			if (rs != null) {
				rs.updateDisplay();
			}
		}
	}

	/// <summary>
	/// The grid is 35 columns by GRID_ROWS rows. The matrix and black texture are created only on
	/// the first call or when forced. Later calls keep them and only re-mark the blocked cells.
	/// </summary>
	void initGridArea(bool bForce = false) {
		const float EXPAND_SIZE = 9.6f;
		gridArea.transform.localScale = new Vector2(EXPAND_SIZE, EXPAND_SIZE);

		const int col = 35;
		int row = GRID_ROWS;

		if (gridAreaTex == null || bForce) {
			gridMatrix = new string[col, row];
			gridAreaTex = MyUtils.createNewTexture(new Vector2(col, row), Color.black);
		}

		var bUpperLand = GameData.instance.isShopLandUnlocked(1);
		var bLowerLand = GameData.instance.isShopLandUnlocked(2);
		// The label moves only while the lower land is locked: y is -0.1, and x is 0.28 when the
		// upper land is locked too, otherwise 0.
		if (!bLowerLand) {
			var textObj = gridArea.transform.Find("Text");
			const float offsetX = 0.28f;
			const float offsetY = -0.1f;
			float x = 0f;
			float y = offsetY;
			if (!bUpperLand) {
				x = offsetX;
			}

			textObj.transform.localPosition = new Vector2(x, y);
		}

		Color clr = MyColor.transparent;
		// Cells with x from 17 to 34 and y from 12 up are always blocked. They are marked "x" and
		// painted transparent.
		for (int x = 17; x < col; ++x) {
			for (int y = 12; y < row; ++y) {
				gridMatrix[x, y] = "x";
				gridAreaTex.SetPixel(x, y, clr);
			}
		}
		// For locked land the column loop runs to GRID_ROWS rather than col. Locked upper land
		// blocks rows 0 to 10, and locked lower land blocks rows 7 to the top.
		if (!bUpperLand) {
			for (int x = 0; x < GRID_ROWS; ++x) {
				for (int y = 0; y < 11; ++y) {
					gridMatrix[x, y] = "x";
					gridAreaTex.SetPixel(x, y, clr);
				}
			}
		}
		if (!bLowerLand) {
			for (int x = 0; x < GRID_ROWS; ++x) {
				for (int y = 7; y < row; ++y) {
					gridMatrix[x,y] = "x";
					gridAreaTex.SetPixel(x, y, clr);
				}
			}
		}
		// All pixel changes are uploaded in one Apply before the texture is turned into the area's
		// sprite.
		gridAreaTex.Apply(false);

		var sprite = MyUtils.loadTexture2Sprite(gridAreaTex, 32f);
		MyUtils.changeSprite(gridArea, sprite);
	}
	// call this function at beginning
	void initOccupiedGrids(bool bForce = false) {
		// The grid must exist before equipment cells are marked, so initGridArea runs first. Each
		// equipment then records its first cell and claims its cells.
		initGridArea(bForce);	

		foreach (EquipmentSprite eqs in equipments) { 
			initEquipmentFirstAxis(eqs);
			setOccupiedGrids(eqs);
		}
	}

	Vector2 initEquipmentFirstAxis(EquipmentSprite eqs) {
		// The collider centre minus half its size gives the bottom-left corner, which becomes the
		// equipment's first occupied cell.
		var colliderSize = MyUtils.getColliderSize(eqs);
		var pos = MyUtils.getColliderPosition(eqs) - new Vector2(colliderSize.x/2f, colliderSize.y/2f);

		eqs.firstOccupiedAxis = getGridAxisAtPosition(pos);

		return eqs.firstOccupiedAxis;
	}

	// the origin is at the left-bottom
	Vector2 getGridPosition(Vector2 axis) {
		// (-9999, -9999) means no origin was given. Any component below -9000 makes the overload
		// compute the current grid origin.
		return getGridPosition(axis, new Vector2(-9999, -9999));
	}
	Vector2 getGridPosition(Vector2 axis, Vector2 origin) {
		if (origin.x < -9000 || origin.y < -9000) {
			origin = getGridAreaOrigin();
		}
		
		int x = (int)(axis.x);
		int y = (int)(axis.y);
		// A cell's position is origin plus index times GRID_SIZE, shifted by 0.15, e.g. axis (2,3)
		// gives origin.x + 2*GRID_SIZE + 0.15.
		float posX = origin.x + (x*GRID_SIZE) + 0.15f; // adjust
		float posY = origin.y + (y*GRID_SIZE) + 0.15f;

		var gridPos = new Vector2 (posX, posY);
		return gridPos;
	}
	Vector2 getGridAxisAtPosition(Vector2 pos) {
		var originPos = getGridAreaOrigin();
		float x = pos.x - originPos.x;
		float y = pos.y - originPos.y;

		// The cast truncates toward zero, so a point less than one GRID_SIZE left of or below the
		// origin still maps to cell 0.
		int colAxis = (int)(x / GRID_SIZE);
		int rowAxis = (int)(y / GRID_SIZE);
		var gridAxis = new Vector2 (colAxis, rowAxis);
		return gridAxis;
	}
	Vector2 getGridAreaOrigin() {
		var size = MyUtils.getBoundarySize(gridArea);
		// The origin is the area's centre minus half its bounds, which is the bottom-left corner.
		var originPos = ((Vector2)gridArea.transform.position) - new Vector2(size.x/2f, size.y/2f);
		return originPos;
	}

	public int getDecorationEffectAtPosition(Vector2 pos) { 
		var gridAxis = getGridAxisAtPosition(pos);
		int col = (int)(gridAxis.x);
		int row = (int)(gridAxis.y);
		int HEIGHT_OFFSET = 2; // in square

		// Rows down to -2 are accepted and clamped to row 0. Anything else out of range logs a
		// warning and returns 0 effect.
		if (col < 35 && col >= 0 && row < GRID_ROWS && row >= -HEIGHT_OFFSET) {
			if (row < 0) { // error handle
				row = 0;
			}
			return gridDecMatrix[col, row];
		}
		else {
			logWarning("axis exceeds boundary. (" + gridAxis.x + "," + gridAxis.y + ")");
			return 0;
		}
	}
	GameObject createDecorationEffectTextMeshAtGrid(Vector2 axis, int value) {
		return createDecorationEffectTextMeshAtGrid(axis, new Vector2(-9999, -9999), value);
	}
	GameObject createDecorationEffectTextMeshAtGrid(Vector2 axis, Vector2 origin, int value) {
		int col = (int)(axis.x);
		int row = (int)(axis.y);
		Vector2 textMeshPos = Vector2.zero;
		textMeshPos = getGridPosition(axis, origin);
		const int ADD_VALUE_THRESHOLD = 50;
		// Shown values are capped at 50, e.g. 75 shows as +50 with a size-10 plus sign. Values
		// below 10 use font 16, others 14, and zero or less gives empty text.
		int addValue = (value > ADD_VALUE_THRESHOLD) ? ADD_VALUE_THRESHOLD : value;
		int fontsizeMeta = (addValue < 10) ? 16 : 14;
		int fontsizeMetaSub = 10;
		const string fontSizeTag = "size";
		string text = (addValue > 0) ? ("<" + fontSizeTag + "="+ fontsizeMetaSub + "> +</" + fontSizeTag + ">" + addValue) : (string.Empty);
		Color color = Decoration.getDecorationTextColorByEffect(addValue);

		// Meshes are cached per cell. Only the first creation positions the mesh, offset by half
		// its bounds; later calls change just its text and colour.
		GameObject mesh = gridTextMatrix[col, row];
		if (mesh == null) {
			mesh = MyUtils.createTextMeshGameObject(text, textMeshPos, color, fontsizeMeta);
			mesh.transform.SetParent(uiLayer);
			
			Vector2 meshSize = MyUtils.getBoundarySize(mesh);
			textMeshPos.x -= meshSize.x/2f;
			textMeshPos.y += meshSize.y/2f;
			mesh.transform.position = textMeshPos;
			
			gridTextMatrix[col, row] = mesh;
		}
		else { // update the text mesh 
			MyUtils.changeText(mesh, text);
			MyUtils.setTextColor(mesh, color);
		}

		return mesh;
	}

	public void setGridColorAtPosition(Vector2 pos) {
		var gridAxis = getGridAxisAtPosition(pos);
		setGridColor(gridAxis);
	}
	public void setGridColor(Vector2 axis) {
		if (gridAreaTex != null) {
			int col = (int)axis.x;
			int row = (int)axis.y;
			gridAreaTex.SetPixel(col, row, MyColor.purple);
			gridAreaTex.Apply();
		}
		else {
			logWarning("gridAreaTex is null!");
		}
	}

	int clearOccupiedGrids(EquipmentSprite eqs) { 
		// Clears using the equipment's stored first cell. The overload below takes a different
		// start cell.
		return setGrids(eqs, GridMode.Clear, eqs.firstOccupiedAxis); 
	} 
	int clearOccupiedGrids(EquipmentSprite eqs, Vector2 firstOccupiedAxis) { 
		return setGrids(eqs, GridMode.Clear, firstOccupiedAxis); 
	}
	int setOccupiedGrids(EquipmentSprite eqs) { 
		return setGrids(eqs, GridMode.Occupied, eqs.firstOccupiedAxis); 
	}
	/// <summary>
	/// Walks occupyCol by occupyRow cells from firstOccupiedAxis. In Occupied mode, free cells are
	/// claimed with the guid and painted light green, and cells owned by other equipment are
	/// painted light red. In Clear mode, the equipment's own cells are freed and painted black, and
	/// other unblocked cells are painted light green without changing their owner. Cells marked "x"
	/// are never touched. Returns the count of newly claimed cells, which is always 0 in Clear
	/// mode.
	/// </summary>
	int setGrids(EquipmentSprite eqs, GridMode mode, Vector2 firstOccupiedAxis) { 
		int occupiedCount = 0;
		var tex = gridAreaTex;
		int texWidth = tex.width;
		int texHeight = tex.height;
		int occupyRow = eqs.dataobj.occupyRow;
		int occupyCol = eqs.dataobj.occupyCol;
		int col = (int)firstOccupiedAxis.x;
		int row = (int)firstOccupiedAxis.y;
		string guid = eqs.dataobj.guid;
		bool bChanged = false;

		// occupy grids (set the grids)
		for (int i = 0; i < occupyCol; ++i) {
			for (int j = 0; j < occupyRow; ++j) {
				bool bValid = false;
				int col2 = col + i; 
				int row2 = row + j;
				// Clamping an out-of-range index leaves bValid false, so any cell outside the
				// texture is skipped rather than written to an edge cell.
				if (col2 > texWidth - 1) {
					col2 = texWidth - 1;
				}
				else if (col2 < 0) {
					col2 = 0;
				}
				else if (row2 > texHeight - 1) {
					row2 = texHeight - 1;
				}
				else if (row2 < 0) {
					row2 = 0;
				}
				else {
					bValid = true;
				}

				if (bValid) {
					
					if (mode == GridMode.Clear) {
						if (gridMatrix[col2, row2] == guid) { // this grid is occupied by self, so make it free
							gridMatrix[col2, row2] = null;
							tex.SetPixel(col2, row2, MyColor.black);
							bChanged = true;
						}
						else if (gridMatrix[col2, row2] != "x") {
							tex.SetPixel(col2, row2, MyColor.lightGreen);
							bChanged = true;
						}
					}
					else if (mode == GridMode.Occupied) {
						if (gridMatrix[col2, row2] == null) { // free grid
							gridMatrix[col2, row2] = guid;
							tex.SetPixel(col2, row2, MyColor.lightGreen);
							bChanged = true;
							++occupiedCount;
						}
						else if (gridMatrix[col2, row2] != guid) {
							if (gridMatrix[col2, row2] != "x") {
								tex.SetPixel(col2, row2, MyColor.lightred);
								bChanged = true;
							}
						}
					}


				}
			}
		}
		// The texture upload happens once, and only when a pixel changed.
		if (bChanged) { 
			tex.Apply(false); 
		}
	
		return occupiedCount;
	}

	void affectGridsWithDecoration(DecorationSprite ds) {
		updateGridsWithDecoration(ds, false);
	}
	void restoreGridsWithDecoration(DecorationSprite ds) {
		updateGridsWithDecoration(ds, true);
	}
	void updateGridsWithDecoration(DecorationSprite ds, bool bRestore) {
		var aura = ds.aura;
		var originPos = getGridAreaOrigin();
		var bottomLeftPos = ds.getLeftBottomPosition();
		var dsGridAxis = getGridAxisAtPosition(bottomLeftPos);

		// The aura size is rounded up to whole cells. Cells outside columns 0 to 34 and rows 0 to
		// 17 are skipped.
		int width = Mathf.CeilToInt(aura.rect.width / GRID_SIZE);
		int height = Mathf.CeilToInt(aura.rect.height / GRID_SIZE);
		for (int j = 0; j < height; ++j) {
			for (int i = 0; i < width; ++i) {
				int y = j + (int)dsGridAxis.y;
				int x = i + (int)dsGridAxis.x;
				if (y < 0 || x < 0 || y > 17 || x > 34) {
					continue;
				}

				var gridPos = getGridPosition(new Vector2(x, y), originPos);
				bool bIn = ds.isPosInsideAura(gridPos);
				// Only cells whose position lies inside the aura and are not blocked change.
				// Adding is uncapped, and restoring clamps at 0, e.g. 5 plus 3 points gives 8 and
				// restoring gives 5 again.
				if (bIn && isGridValid(x,y)) {
					int oldEffect = gridDecMatrix[x, y];
					int newEffect;
					if (bRestore) {
						newEffect = oldEffect - ds.getEffectPoints();
						if (newEffect < 0) {
							newEffect = 0;
						}
					}
					else {
						newEffect = oldEffect + ds.getEffectPoints();
					}
					gridDecMatrix[x, y] = newEffect;
					
					// Once any text mesh exists, bDidCreateDecorationTextMesh keeps meshes updated
					// even when effects are hidden; in that case the mesh is deactivated.
					if (bShowDecorationEffect || bDidCreateDecorationTextMesh) {
						bDidCreateDecorationTextMesh = true;
						var mesh = createDecorationEffectTextMeshAtGrid(new Vector2(x, y), originPos, newEffect); 
						if (!bShowDecorationEffect) {
							mesh.SetActive(false);
						}
					}

				}
			}
		}
	}
	
	bool isGridValid(int col, int row) {
		// Only blocked cells ("x") are invalid. A cell owned by equipment still counts as valid.
		var element = gridMatrix[col, row];
		return (element != "x");
	}
}
