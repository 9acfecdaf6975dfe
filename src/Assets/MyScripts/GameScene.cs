/*
 * Settles finished repair, upgrade and crafting jobs at shop equipment. Each one charges the
 * item's owner, pays the player, grants experience, bumps GameData counters and tells the
 * customer's sprite the job is done. The file also lays out the toolbar and its badge counts,
 * pauses and resumes the scene's actors, and gathers the visible dialogs. It rebuilds sprites for
 * lost items, lost gold, lost materials and garbage from GameData lists. Each show* method first
 * calls its clear* counterpart and then creates one sprite per stored entry, tracking them in
 * collectableItems, lostGolds, lostMaterials or garbages. The matching remove* methods drop a
 * single sprite from its list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI = UnityEngine.UI;

public partial class GameScene : MyScene {
  /// <summary>
  /// Returns true when the repair is completed, and sets bDidNotifyCustomer when the owner's sprite
  /// was looked up for notification. With bIncrMaxDur the call is an advanced repair that restores
  /// maximum durability and costs the player money and gems as well as the owner.
  /// </summary>
  public bool onFinishRepairingItem(MonsterSprite worker, Item item, 
      EquipmentSprite operatingEqs, bool bNotifyCustomer, bool bIncrMaxDur,
      out bool bDidNotifyCustomer) {
    // The out parameter is assigned before the null check so that the early return leaves it
    // defined, as C# requires.
    bDidNotifyCustomer = false;
    if (item == null || item.owner == null || operatingEqs == null) {
      logWarning("item or its owner or operatingEqs is null!");
      SoundManager.playError();
      return false;
    }

    bool bIsFinished = false;
    Monster owner = item.owner;
    bool bCanAfford = false;
    int cost = 0;
    int advCost = 0;
    if (bIncrMaxDur) {
      // Two prices are taken from the same call. The non-bottom price is charged to the owner, and
      // the bottom price plus 5 gems is paid by the player. All three balances must cover their
      // share for the repair to go ahead.
      cost = item.getAdvanceRepairCost(bBottomPrice:false);
      advCost = item.getAdvanceRepairCost(bBottomPrice:true);
      if (owner.money >= cost && 
          GameData.instance.playerData.money >= advCost &&
          GameData.instance.getGem() >= 5) {
        bCanAfford = true;
      } else {
        if (worker.isPlayer()) {
          alert("S_ALERT_PLAYER_CANNOT_AFFORD");
          SoundManager.playError();
        }
        bNotifyCustomer = true;
      }
    } else {
      cost = item.getRepairCost();
      if (owner.money >= cost) {
        bCanAfford = true;
      } else {
        if (worker.isPlayer()) {
          alert("S_ALERT_MONSTER_CANNOT_AFFORD");
          SoundManager.playError();
        }
        bNotifyCustomer = true;
        bIsFinished = true;
      }
    }

    if (bCanAfford) {
      // Both the owner's money and its tmpMoney are reduced by the same cost.
      owner.decreaseMoney(cost);
      owner.tmpMoney -= cost;
      Vector3 flyingPos = operatingEqs.transform.position;
      flyingPos.y += 0.5f;

      if (bIncrMaxDur) {
        // The player's net gain is cost minus advCost. For example, cost 300 and advCost 200 leave
        // the player 100 richer and 5 gems poorer. GameData is updated directly here, so the panel
        // is refreshed through showPlayerInfo instead of this class's increaseMoney.
        GameData.instance.increaseMoney(cost);
        GameData.instance.decreaseMoney(advCost);
        GameData.instance.decreaseGem(5);
        showPlayerInfo(bUpdateTime:true);
        item.repairMaxDurability();
        SoundManager.play("cash_register");

        showFlyingLostMoney(advCost, flyingPos);
        showFlyingGainedMoney(cost, flyingPos);
      } else {
        // This goes through increaseMoney below, which animates the money panel and plays the
        // register sound. The equipment's income total also grows by the cost.
        increaseMoney(cost);
        item.repair();
        operatingEqs.dataobj.income += cost;

        showFlyingGainedMoney(cost, flyingPos);
        GameData.instance.increaseTotalEarnedMoney(cost);
      }

      int exp = item.getRepairExp();
      if (!worker.isPlayer()) {
        // Experience from a non-player worker is multiplied by GRID_SIZE and rounded with
        // Mathf.RoundToInt. The result is still credited to the player on the next line.
        exp = Mathf.RoundToInt(exp * GRID_SIZE);
      }
      player.increaseExp(exp);

      item.owner.feedAttr(1f, false);

      SoundManager.play("something_dropped");
      GameData.instance.increaseTotalRepairCount();
      updatePrizeCupDisplay();

      bIsFinished = true;
    }

    // The owner's sprite is told only when the caller asked for it or when the owner or player
    // could not pay.
    if (bNotifyCustomer) {
      bDidNotifyCustomer = true;
      MonsterSprite monsterSprite = findMonsterSpriteByData(owner);
      if (monsterSprite != null) {
        monsterSprite.notifyEquipmentActionDone(bIsFinished);
      }
    }

    return bIsFinished;
  }

  /// <summary>
  /// Returns true when the upgrade is done. Unlike repair, the owner's sprite is notified on every
  /// non-null path, whether or not the upgrade succeeded.
  /// </summary>
  public bool onFinishUpgradingItem(Item item, EquipmentSprite operatingEqs) {
    log("onFinishUpgradingItem... item: " + item);
    if (item == null || item.owner == null) {
      logWarning("item or owner is null!");
      SoundManager.playError();
      return false;
    }

    bool bIsFinished = false;
    bool bCanAfford = false;
    Monster owner = item.owner;
    int cost = item.getUpgradeCost();
    // The owner's money is checked first, then each required material against the player's stock.
    // The first shortfall raises an alert and stops the loop.
    if (owner.money >= cost) {
      bCanAfford = true;
      var materials = item.getMaterialsForUpgrade();
      foreach (ItemMaterial.Type materialType in materials.Keys) {
        int number = materials[materialType];
        int materialNum = GameData.instance.getMaterialNumber(materialType);
        if (materialNum < number) {
          alert("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
          SoundManager.playError();
          bCanAfford = false;
          break;
        }
      }
    } else {
      alert("S_ALERT_MONSTER_CANNOT_AFFORD");
      SoundManager.playError();
    }

    if (bCanAfford) {
      // Materials are fetched again and each type is deducted by its required count, only after
      // every check has passed.
      var materials = item.getMaterialsForUpgrade();
      foreach (ItemMaterial.Type materialType in materials.Keys) {
        int number = materials[materialType];
        GameData.instance.decreaseMaterial(materialType, number);
      }

      owner.decreaseMoney(cost);
      owner.tmpMoney -= cost;

      // The player is paid the item's evaluated price, taken before upgrade(1) runs. The equipment
      // income and the total-earned counter record the owner's cost instead.
      int money = item.evalPrice();
      increaseMoney(money);
      item.upgrade(1);
      int exp = item.getUpgradeExp();
      player.increaseExp(exp);
      item.owner.feedAttr(1f, false);

      // Without equipment the flying effects start at the world origin. The money text is drawn
      // 0.5 units higher than the material icons' base position.
      Vector2 pos = Vector2.zero;
      if (operatingEqs != null) {
        pos = operatingEqs.transform.position;
      }
      // The icons shown are the types from item.getMaterials(), not the upgrade materials that
      // were deducted above.
      List<ItemMaterial.Type> list = new List<ItemMaterial.Type>();
      var itemMaterials = item.getMaterials();
      foreach (ItemMaterial.Type type in itemMaterials.Keys) {
        list.Add(type);
      }
      showFlyingMaterials(list, pos, startOffsetY:0.5f);

      pos.y += 0.5f;
      showFlyingGainedMoney(money, pos);
      if (operatingEqs != null) {
        operatingEqs.dataobj.income += cost;
      }
      SoundManager.play("something_dropped");
      GameData.instance.increaseTotalUpgradeCount();
      GameData.instance.increaseTotalEarnedMoney(cost);
      updatePrizeCupDisplay();

      bIsFinished = true;
    }

    MonsterSprite monsterSprite = findMonsterSpriteByData(owner);
    if (monsterSprite != null) {
      monsterSprite.notifyEquipmentActionDone(bIsFinished);
    }
    return bIsFinished;
  }

  /// <summary>
  /// Turns a finished build into a real item. The item is made from refItem's prototype, has its
  /// quality and factors rolled and maker, skill and familiarity effects applied, then has
  /// attributes fed and its price set. Only if consumeResource succeeds is the item counted,
  /// routed, rewarded and animated.
  /// </summary>
  public void onFinishBuildingItem(Item refItem, MonsterSprite worker,
      bool bPlaySound=true) {
    if (bTutorialEnabled) {
      clearIndicators();
      showTutorial(29);
    }

    if (refItem != null) {
      Item item = GameManager.getPrototypeItem(refItem);
      // The item from getPrototypeItem is marked as a non-prototype before any of the later steps
      // are applied to it.
      item.bPrototype = false;
      item.decideQuality();
      item.decideFactors();
      item.affectByItemMaker();
      item.affectByPlayerSkill();
      item.affectByFamiliarity();
      item.feedAttributes(bNotify:true, bMultiMsg:false, bFeedSubCategory:true);
      item.evalPrice(bUpdate:true);

      bool bSucceeded = item.consumeResource();
      if (bSucceeded) {
        showPlayerInfo(bUpdateTime:true);

        switch (item.kind) {
        case Item.Kind.Weapon: GameData.instance.increaseTotalMadeWeapons(); break;
        case Item.Kind.Armor: GameData.instance.increaseTotalMadeArmors(); break;
        case Item.Kind.Potion: GameData.instance.increaseTotalMadePotions(); break;
        }

        bool bDropped = false;
        RackSprite rs = null;
        RackSprite chest = null;
        // An accepted job that wants this item takes priority and only its finished count is
        // raised. Otherwise the item goes to a rack (checked only when auto hauling is on), then
        // to a chest, and as a last resort is dropped at the worker's feet.
        Job job = GameData.instance.checkAcceptedJobsWithItem(item);
        if (job != null) {
          job.increaseFinishedNumber(1);
          if (bPlaySound) {
            SoundManager.play("say_yes");
          }
        } else {
          if (bAutoHauling) {
            rs = getASuitableRack(item);
          }
          chest = getASuitableChest(item);
          if (rs != null) {
            rs.addItem(item);
          } else if (chest != null) {
            chest.addItem(item);
          } else {
            // A dropped item becomes a collectable on the floor, so bDropped skips the flight
            // animation further down.
            dropItem(item, worker.getFootPos(), new Vector2(0.5f, -0.5f));
            bDropped = true;
          }
        }

        int exp = item.getCraftedExp();
        if (!worker.isPlayer()) {
          exp = Mathf.RoundToInt(exp * GRID_SIZE);
        }
        player.increaseExp(exp);

        if (worker.isPlayer()) {
          // Only items built by the player can raise prototype familiarity, and comprehend() plays
          // only when the roll succeeds.
          if (attemptComprehendItem(item)) {
            player.comprehend();
          }
        }

        if (item.quality == Item.Quality.Epic) {
          GameData.instance.increaseTotalMadeEpicItems();
          updatePrizeCupDisplay();
        }
        if (bPlaySound) {
          string soundName = item.isEpic ? "gain_epic_item" : "gain_item";
          SoundManager.play(soundName);
        }

        Color color = Item.getColorByQuality(item.quality);
        Vector2 textPos = worker.getFootPos();
        ++textPos.y;
        // The item name floats one unit above the worker's feet in its quality colour.
        showFlyingText(item.name, textPos, 36, color, bGrow:true);

        if (!bDropped) {
          Sprite sprite = item.getSprite();
          if (sprite != null) {
            Vector2 makerPos = worker.getFootPos();
            // Weapons, armor and potions fly from their maker station, and any other kind from the
            // worker's feet. The destination is the left cabinet for a job, otherwise the rack or
            // chest, with a fallback to the world origin.
            switch (item.kind) {
            case Item.Kind.Weapon: makerPos = weaponMaker.transform.position; break;
            case Item.Kind.Armor: makerPos = armorMaker.transform.position; break;
            case Item.Kind.Potion: makerPos = potionMaker.transform.position; break;
            }
            Vector2 destPos = Vector2.zero;
            if (job != null) {
              destPos = cabinetLeft.transform.position;
            } else if (rs != null) {
              destPos = rs.getPosition();
            } else if (chest != null) {
              destPos = chest.getPosition();
            }
            const float duration = 1f;
            float scale = item.getDisplayScale() * 1.2f;
            showFlyingCraftedItem(sprite, item.isEpic, makerPos, destPos,
                duration, scale, delegate() {
              if (bPlaySound) {
                SoundManager.play("something_dropped");
              }
              if (rs != null) {
                rs.updateDisplay();
              } else if (chest != null) {
                chest.updateDisplay();
              }
            });
          }
        }

        // While the advanced tutorial is unfinished and some material is below 10 (see
        // isMaterialsEnough), tutorial step 100 is started.
        if (!Tutorial.isFinishedAdvance() && !isMaterialsEnough()) {
          tutorial.start(100, 1f);
        }
      } else {
        growl("S_ALERT_MATERIALS_ARE_NOT_ENOUGH");
        SoundManager.playError();
      }
    } else {
      MyUtils.logWarning("cannot find finished item!");
    }
  }

  /// <summary>
  /// Rolls for a familiarity gain on the item's kind, type and level. With divisor 1 the threshold
  /// is 5 minus the familiarity, so familiarity 0 passes on rolls 0 to 4, familiarity 2 passes only
  /// below 3, and familiarity 3 or more never rolls.
  /// </summary>
  bool attemptComprehendItem(Item aItem) {
    if (aItem != null) {
      const int divisor = 1;
      int type = Item.getType(aItem);
      int familiar = GameData.instance.getPrototypeFamiliar(aItem.kind, type,
          aItem.level);
      if (familiar < divisor*3) {
        int denom = 5;
        denom -= familiar / divisor;
        int rand = MyUtils.randomInt(100);
        if (rand < denom) {
          GameData.instance.increasePrototypeFamiliar(
              aItem.kind, type, aItem.level);
          GameData.instance.checkPrototypeGrandmasterAchievements();
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// On PC resolutions the toolbar is pinned to the top, resized, re-skinned and recoloured, and
  /// its buttons are shifted down by 3. On every resolution the buttons are then spread evenly
  /// across the toolbar width and centred vertically.
  /// </summary>
  void initTooblar() {
    float tempOffsetY = 0;
    if (GameManager.isResolutionForPC()) {
      tempOffsetY = 3;

      Vector2 screenSize = MyUtils.getScreenSize();
      toolbar.transform.position = new Vector2(0, screenSize.y);
      MyUtils.setRTLeftRight(toolbar, screenSize.x / 2, 0);
      float toolbarH = GameManager.getGeneralToolbarHeight(); 
      toolbar.SetHeight(toolbarH);

      Sprite bg = MyUtils.getSpriteFromSheet("bg_toolbar", "ui_atlas");
      MyUtils.changeSprite(toolbar, bg);
      MyUtils.setColor(toolbar, MyColor.white);

      foreach (RectTransform child in toolbar.transform) {
        child.SetSize(new Vector2(displayButtonWH, displayButtonWH));
        // The alpha is 0xFF * 0.63 = 160.65, which the byte cast truncates to 160.
        MyUtils.setColor(child.gameObject,
            new Color32(0, 0, 0, (byte)(0xFF * 0.63f)));
      }

      Transform icon = btnBack.transform.Find("Image");
      MyUtils.setColor(icon.gameObject, new Color32(0xDC, 0xDC, 0xDC, 0xFF));
    }

    Vector2 boundarySize = MyUtils.getBoundarySize(toolbar);
    int childCount = toolbar.transform.childCount;
    // The n buttons leave n+1 equal gaps. For example, width 500 with 4 buttons of 80 gives (500 -
    // 320) / 5 = 36, so the buttons sit at x = 36, 152, 268 and 384.
    float horizontalMargin = (boundarySize.x
        - childCount * displayButtonWH) / (childCount + 1);
    int index = 0;
    foreach (RectTransform child in toolbar.transform) {
      float posX = horizontalMargin + index * 
          (displayButtonWH + horizontalMargin);
      // For a 100-high toolbar and 80-high buttons this is (80 - 100) / 2 = -10, or -13 once the
      // PC offset is applied.
      float posY = (displayButtonWH - boundarySize.y) / 2 - tempOffsetY;
      child.SetLeftTopPosition(new Vector2(posX, posY));
      ++index;
    }

    updateToolbar();
  }

  /// <summary>
  /// Refreshes four badges: unspent skill points, newly added equipment, customers still flagged
  /// bNew, and equipment types not yet viewed.
  /// </summary>
  public void updateToolbar() {
    int number = GameData.instance.getSkillPoints();
    updateToolbarButtonNumber(btnSkill, number);
    updateToolbarButtonNumber(btnArrange, TempData.instance.newEquipmentNumber);
    int customerNumber = 0;
    List<Monster> customers = GameData.instance.getCustomers();
    foreach (Monster customer in customers) {
      if (customer.bNew) {
        ++customerNumber;
      }
    }
    updateToolbarButtonNumber(btnCustomer, customerNumber);
    int eqNumber = Equipment.getUnviewedTypeCount();
    updateToolbarButtonNumber(btnEquipment, eqNumber);
  }

  public void resetNewEquipmentNumber() {
    TempData.instance.newEquipmentNumber = 0;
    updateToolbarButtonNumber(btnArrange, TempData.instance.newEquipmentNumber);
  }

  /// <summary>
  /// Counts of zero or less hide the badge. On PC the badge is sized to 60% of the button's width
  /// and 50% of its height, so an 80x80 button gets a 48x40 badge with a maximum font size of 38.
  /// </summary>
  void updateToolbarButtonNumber(GameObject button, int number) {
    GameObject numberPanel = button.transform.Find("Number Panel").gameObject;
    if (number > 0) {
      Transform textT = numberPanel.transform.Find("Text");

      if (GameManager.isResolutionForPC()) {
        Vector2 boundarySize = MyUtils.getBoundarySize(button);
        int w = Mathf.RoundToInt(boundarySize.x * 0.6f);
        int h = Mathf.RoundToInt(boundarySize.y * 0.5f);
        numberPanel.SetSize(new Vector2(w, h));
        UI.Text text = textT.GetComponent<UI.Text>();
        text.resizeTextMaxSize = h - 2;
      }

      MyUtils.changeText(textT, number.ToString());
      numberPanel.SetActive(true);
    } else {
      numberPanel.SetActive(false);
    }
  }

  /// <summary>
  /// Returns true only when at least one material is stored and every stored count is at least 10.
  /// An empty stock returns false.
  /// </summary>
  bool isMaterialsEnough() {
    var materials = GameData.instance.getMaterials();
    bool bIsValid = true;
    if (materials.Count > 0) {
      var keyList = materials.Keys.ToList();
      foreach (ItemMaterial.Type mt in keyList) {
        int number = materials[mt];
        if (number < 10) {
          bIsValid = false;
          break;
        }
      }
    } else {
      bIsValid = false;
    }

    return bIsValid;
  }

  void clearLostItems() {
    foreach (CollectableItem collectableItem in collectableItems) {
      if (collectableItem != null && collectableItem.gameObject != null) {
        Destroy(collectableItem.gameObject);
      }
    }
    collectableItems.Clear();
  }

  /// <summary>
  /// Rebuilds the floor collectables from GameData's lost-item list after destroying the current
  /// ones.
  /// </summary>
  void showLostItems() {
    clearLostItems();

    List<Item> items = GameData.instance.getLostItems();
    foreach (Item item in items) {
      createCollectableItem(item);
    }
  }

  /// <summary>
  /// The item leaves its rack and is recorded as lost straight away, while its sprite appears after
  /// the delay. The sprite is then moved from its random garbage-area spot to pos and jumps by
  /// offset.
  /// </summary>
  public void dropItem(Item item, Vector2 pos, Vector2 offset, float delay=0) {
    item.rack = null;
    GameData.instance.addLostItem(item);

    MyUtils.delayProcess(delay, delegate() {
      CollectableItem cit = createCollectableItem(item);
      cit.transform.position = pos;
      cit.jumpRandomly(offset, 1);
      SoundManager.playJump();
    });
  }

  /// <summary>
  /// Weapons and armor get a tilt of 60 to 120 degrees, with the sign flipped on a 50 chance. Every
  /// collectable is placed at a random point inside a randomly chosen garbage area and is tracked
  /// in collectableItems.
  /// </summary>
  public override CollectableItem createCollectableItem(Item item) {
    CollectableItem cit = base.createCollectableItem(item, garbageLayer);
    if (cit != null) {
      cit.gameScene = this;
      if (item.isWeapon || item.isArmor) {
        int degree = MyUtils.randomIntWithin(60, 120);
        if (MyUtils.chance(50)) {
          degree *=  -1;
        }
        cit.transform.rotation = Quaternion.Euler(0, 0, degree);
      }
      int areasNumber = garbageAreas.Length;
      int areaIndex = MyUtils.randomInt(areasNumber);
      GameObject area = garbageAreas[areaIndex];
      Vector2 pos = MyUtils.getRandomPosWithin(area);
      cit.transform.position = pos;
      cit.initSortingOrder();
      collectableItems.Add(cit);
    }

    return cit;
  }

  public void removeCollectableItem(CollectableItem cit) {
    collectableItems.Remove(cit);
  }

  void clearLostGolds() {
    foreach (Gold gold in lostGolds) {
      if (gold != null && gold.gameObject != null) {
        Destroy(gold.gameObject);
      }
    }
  }

  void showLostGolds() {
    clearLostGolds();

    List<int> golds = GameData.instance.getLostGolds();
    foreach (int value in golds) {
      createLostGold(value);
    }
  }

  /// <summary>
  /// Gold is parented to the object layer rather than the garbage layer. Its collider is enlarged
  /// to 2x2 before it gets a random position in a garbage area.
  /// </summary>
  public Gold createLostGold(int value) {
    Gold gold = Gold.getInstance(value);
    gold.transform.SetParent(objectLayer);
    gold.gameScene = this;
    gold.generalScene = this;
    var bc2d = gold.GetComponent<BoxCollider2D>();
    bc2d.size = new Vector2(2, 2);

    int areasNumber = garbageAreas.Length;
    int areaIndex = MyUtils.randomInt(areasNumber);
    GameObject area = garbageAreas[areaIndex];
    Vector2 pos = MyUtils.getRandomPosWithin(area);
    gold.transform.position = pos;
    gold.initSortingOrder();

    lostGolds.Add(gold);
    return gold;
  }

  public void removeLostGold(Gold g) {
    lostGolds.Remove(g);
  }

  void clearLostMaterials() {
    foreach (ItemMaterial im in lostMaterials) {
      if (im != null && im.gameObject != null) {
        Destroy(im.gameObject);
      }
    }
  }

  void showLostMaterials() {
    clearLostMaterials();

    List<ItemMaterial.Type> types = GameData.instance.getLostMaterials();
    foreach (ItemMaterial.Type type in types) {
      createLostMaterial(type);
    }
  }

  /// <summary>
  /// A null instance for the type is skipped and returned as null without being tracked.
  /// </summary>
  public ItemMaterial createLostMaterial(ItemMaterial.Type type) {
    ItemMaterial im = ItemMaterial.getInstance(type);
    if (im != null) {
      im.transform.SetParent(garbageLayer);
      im.gameScene = this;
      int areasNumber = garbageAreas.Length;
      int areaIndex = MyUtils.randomInt(areasNumber);
      GameObject area = garbageAreas[areaIndex];
      Vector2 pos = MyUtils.getRandomPosWithin(area);
      im.transform.position = pos;
      im.initSortingOrder();
      lostMaterials.Add(im);
    }

    return im;
  }

  public void removeLostMaterial(ItemMaterial im) {
    lostMaterials.Remove(im);
  }

  void clearGarbages() {
    foreach (GarbageSprite gs in garbages) {
      Destroy(gs.gameObject);
    }
    garbages.Clear();
  }

  /// <summary>
  /// One garbage is generated for each full 900 seconds since the last generation. Only the whole
  /// intervals consumed are passed to the reset, so 2000 elapsed seconds gives n = 2 and passes
  /// 1800.
  /// </summary>
  void showGarbages() {
    clearGarbages();

    int elapsedSeconds = GameData.instance.getElapsedSecondsFromLastGenerateGarbageTime();
    int n = elapsedSeconds / 900;
    if (n > 0) {
      int passedSeconds = 900 * n;
      GameData.instance.resetGenerateGarbageTime(passedSeconds);
    }
    for (int i = 0; i < n; ++i) {
      Garbage data = generateGarbage();
      // When GameData refuses a new garbage, the generation time is reset and the remaining
      // generations are skipped.
      if (!GameData.instance.addGarbage(data, false)) {
        GameData.instance.resetGenerateGarbageTime();
        MyUtils.log("reset garabage time as now!!!!!!!!!!!!");
        break;
      }
    }

    List<Garbage> list = GameData.instance.getGarbages();
    // Every stored garbage, old and new, is recreated as a sprite at its saved coordinates.
    foreach (Garbage data in list) {
      var gs = GarbageSprite.getInstance(data);
      gs.transform.SetParent(garbageLayer);
      gs.transform.position = new Vector2(data.x, data.y);
      garbages.Add(gs);
    }
  }

  public void removeGarbage(GarbageSprite gs) {
    garbages.Remove(gs);
  }

  /// <summary>
  /// The garbage's position is fixed here from a random garbage area, so it is stored in the data
  /// and reused by showGarbages.
  /// </summary>
  Garbage generateGarbage() {
    Garbage data = Garbage.getInstance();
    if (data != null) {
      int areasNumber = garbageAreas.Length;
      int areaIndex = MyUtils.randomInt(areasNumber);
      GameObject area = garbageAreas[areaIndex];
      Vector2 pos = MyUtils.getRandomPosWithin(area);
      data.x = pos.x;
      data.y = pos.y;
    }
    return data;
  }

  /// <summary>
  /// Actors are stopped only when the base scene actually paused. Monsters and the player are
  /// deactivated and equipment is paused.
  /// </summary>
  public override bool pause() {
    if (base.pause()) {
      foreach (MonsterSprite monster in monsters) {
        monster.deactivate();
      }
      if (player != null) {
        player.deactivate();
      }
      foreach (EquipmentSprite eqs in equipments) {
        eqs.pause();
      }

      return true;
    }
    return false;
  }

  /// <summary>
  /// After a successful base resume, only valid and enabled monsters are reactivated and the rest
  /// are logged. The camera follow is then set up again.
  /// </summary>
  public override bool resume(bool bForce=false) {
    if (base.resume(bForce)) {
      foreach (MonsterSprite monster in monsters) {
        if (monster.isValid && monster.isActiveAndEnabled) {
          monster.activate();
        } else {
          logWarning("the monster[" + monster.displayName +"] is invalid!");
        }
      }
      if (player != null && player.isActiveAndEnabled) {
        player.activate();
      }
      foreach (EquipmentSprite eqs in equipments) {
        eqs.resume();
      }

      makeCameraFollow();

      return true;
    }
    return false;
  }

  /// <summary>
  /// The player is hidden along with the monsters, and showAllMonsters shows it again.
  /// </summary>
  public void hideAllMonsters() {
    foreach (MonsterSprite monster in monsters) {
      monster.gameObject.SetActive(false);
    }
    player.gameObject.SetActive(false);
  }

  public void showAllMonsters() {
    foreach (MonsterSprite monster in monsters) {
      monster.gameObject.SetActive(true);
    }
    player.gameObject.SetActive(true);
  }

  void showReviewScores() {
    float avg = GameData.instance.getAvgReviewScores();
    // The average is shown with one decimal place, so 3.67 displays as 3.7.
    MyUtils.changeText(lblReviewScore, avg.ToString("F1"));
  }

  /// <summary>
  /// Every scene-level payment goes through GameData and animates the money panel with a register
  /// sound.
  /// </summary>
  public void increaseMoney(int money) {
    GameData.instance.increaseMoney(money);
    playerInfoPanel.showPlayerMoney(bAnimate:true);
    SoundManager.play("cash_register");
  }

  /// <summary>
  /// Extends the base list with each scene-specific dialog that exists and is currently visible, in
  /// the fixed order below.
  /// </summary>
  public override List<MyDialog> getCurrVisibleDialogs() {
    var list = base.getCurrVisibleDialogs();
    if (itemMakerDlg != null && itemMakerDlg.isVisible()) {
      list.Add(itemMakerDlg);
    }
    if (upgradeMakerDlg != null && upgradeMakerDlg.isVisible()) {
      list.Add(upgradeMakerDlg);
    }
    if (itemListDlg != null && itemListDlg.isVisible()) {
      list.Add(itemListDlg);
    }
    if (materialListDlg != null && materialListDlg.isVisible()) {
      list.Add(materialListDlg);
    }
    if (materialInfoDlg != null && materialInfoDlg.isVisible()) {
      list.Add(materialInfoDlg);
    }
    if (monsterListDlg != null && monsterListDlg.isVisible()) {
      list.Add(monsterListDlg);
    }
    if (monsterHandbookDlg != null && monsterHandbookDlg.isVisible()) {
      list.Add(monsterHandbookDlg);
    }
    if (eqSettingsDlg != null && eqSettingsDlg.isVisible()) {
      list.Add(eqSettingsDlg);
    }
    if (reviewListDlg != null && reviewListDlg.isVisible()) {
      list.Add(reviewListDlg);
    }
    if (enchantItemDlg != null && enchantItemDlg.isVisible()) {
      list.Add(enchantItemDlg);
    }
    if (achievementDlg != null && achievementDlg.isVisible()) {
      list.Add(achievementDlg);
    }
    if (dailyRewardDlg != null && dailyRewardDlg.isVisible()) {
      list.Add(dailyRewardDlg);
    }
    if (dailyReportDlg != null && dailyReportDlg.isVisible()) {
      list.Add(dailyReportDlg);
    }
    if (eqListDlg != null && eqListDlg.isVisible()) {
      list.Add(eqListDlg);
    }
    if (skillTreeDlg != null && skillTreeDlg.isVisible()) {
      list.Add(skillTreeDlg);
    }
    if (analyticsDlg != null && analyticsDlg.isVisible()) {
      list.Add(analyticsDlg);
    }
    if (jobInfoDlg != null && jobInfoDlg.isVisible()) {
      list.Add(jobInfoDlg);
    }
    if (strategyDlg != null && strategyDlg.isVisible()) {
      list.Add(strategyDlg);
    }
    if (travelDlg != null && travelDlg.isVisible()) {
      list.Add(travelDlg);
    }
    if (travelResultDlg != null && travelResultDlg.isVisible()) {
      list.Add(travelResultDlg);
    }
    if (employeeListDlg != null && employeeListDlg.isVisible()) {
      list.Add(employeeListDlg);
    }
    if (employeeInfoDlg != null && employeeInfoDlg.isVisible()) {
      list.Add(employeeInfoDlg);
    }
    if (chooseModelDlg != null && chooseModelDlg.isVisible()) {
      list.Add(chooseModelDlg);
    }
    if (stashEqListDlg != null && stashEqListDlg.isVisible()) {
      list.Add(stashEqListDlg);
    }
    if (designShopDlg != null && designShopDlg.isVisible()) {
      list.Add(designShopDlg);
    }
    if (equippedItemInfoDlg != null && equippedItemInfoDlg.isVisible()) {
      list.Add(equippedItemInfoDlg);
    }
    if (itemPrototypeDlg != null && itemPrototypeDlg.isVisible()) {
      list.Add(itemPrototypeDlg);
    }
    if (eqInfoDlg != null && eqInfoDlg.isVisible()) {
      list.Add(eqInfoDlg);
    }
    if (transformDlg != null && transformDlg.isVisible()) {
      list.Add(transformDlg);
    }
    if (drawBoardDlg != null && drawBoardDlg.isVisible()) {
      list.Add(drawBoardDlg);
    }
    if (drawMonsterDlg != null && drawMonsterDlg.isVisible()) {
      list.Add(drawMonsterDlg);
    }
    if (drawTshirtDlg != null && drawTshirtDlg.isVisible()) {
      list.Add(drawTshirtDlg);
    }
    return list;
  }

  /// <summary>
  /// The outer routine runs without pending. Outside edit mode, a second pending routine opens the
  /// stash list and clears the new-equipment badge.
  /// </summary>
  void onClickDepository(MyObject myobj) {
    onClickObjectRoutine(myobj, delegate() {
      if (!bEditMode) {
        onClickObjectRoutine(myobj, delegate() {
          showStashEqListDialog();
          resetNewEquipmentNumber();
        }, bPending:true);
      }
    }, bPending:false);
  }

  /// <summary>
  /// On Steam, the mirror world can be entered only while bEnableMirrorWorld is set, and confirming
  /// clears the flag and stops the blink. On other platforms the click tries to show a video ad.
  /// </summary>
  void onClickCrystallBall(MyObject myobj) {
    if (GameManager.isPlatformSteam()) {
      if (bEnableMirrorWorld) {
        confirm("S_CONFIRM_ENTER_MIRROR_WORLD", delegate() {
          disableCrystalBallBlink();
          bEnableMirrorWorld = false;
          playEnterMirrorWorldAnimation();
        });
      } else {
        growl("S_GROWL_NOTHING_HAPPENED");
      }
    } else {
      onClickObjectRoutine(myobj, delegate() {
        attemptShowVideoAD();
      }, bPending:false);
    }
  }
}
