/*
 * Models a shop visitor: choosing goods, checking out at a counter, dropping loot, answering a
 * worker, timed training on equipment, and the enchant, repair and upgrade services. A worker's
 * visit enters through onResponse, which walks the worker over or calls processResponse; that
 * dispatches on targetEquipment's type to checkout or to a service dialog. Finishing goes through
 * processNextActionInShopRoutine directly or through notifyEquipmentActionDone. Training runs as
 * the operatingCoroutine started by processOperating and ends in finishOperating, or is cut short
 * by stopOperating. The methods share targetEquipment, dataobj.chosenItems, the waiting,
 * processing and operating flags, and elapsedOperatingTime, and most of them clear targetEquipment
 * when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MonsterSprite : MyObject {
	/// <summary>
	/// Returns one item from the list worth buying or equipping, or null. Null comes back when the
	/// monster is not actionable, the list is null or empty, nothing qualifies, or the final
	/// dataobj.isAbleToEquipItem check rejects the pick. The list is shuffled first, so every index
	/// pick and every first-match loop below follows that random order.
	/// </summary>
	protected Item browseItems(List<Item> items, Item.Kind targetKind) {
		if (isActionable && items != null) {
			int numberOfItems = items.Count;
			int itemIndex = -1;

			if (numberOfItems > 0) {
				MyUtils.shuffle(items);

				switch (targetKind) {
					// Only one randomly picked entry is judged here, not the whole list. A good
					// item elsewhere in the list can therefore be missed and the call can return
					// null.
					case Item.Kind.Unknown:
					{ // check if the item is worth to replace the current one.
						int randIdx = MyUtils.randomInt(numberOfItems);
						Item item = items[randIdx];
						int requiredLevel = item.getRequiredLevel();
						
						// if the monster is not able to equip this item, then ignore it.
						if (dataobj.level >= requiredLevel) {
							if (item.isWeapon) {
								Weapon weaponItem = (Weapon)item;
								float curValue = 0f;

								// With nothing equipped the bar stays at 0, so any weapon with a
								// positive value counts as an upgrade.
								if (dataobj.weapon != null) {
									curValue = caluclateWeaponValue(dataobj.weapon);
								}

								float itemValue = caluclateWeaponValue(weaponItem);

								// as long as the item is stronger than the one currently equipped, its good.
								if (itemValue > curValue) {
									itemIndex = randIdx;
								}
							} else if (item.isArmor) {
								Armor armorItem = (Armor)item;
								float curValue = 0f;

								Armor curArmor = dataobj.getArmor(armorItem.type);
								if (curArmor != null) {
									curValue = caluclateArmorValue(curArmor);
								}

								float itemValue = caluclateArmorValue(armorItem);

								if (itemValue > curValue) {
									itemIndex = randIdx;
								}
							} else if (item.isPotion) {
								Potion potionItem = (Potion)item;

								// Mana potions count only for a wise monster that regenerates
								// under 3 MP and knows at least one magic. Every other potion is
								// accepted whenever another potion can still be carried.
								if (dataobj.isAbleToCarryMorePotions()) {
									if (potionItem.isManaPotion()) {
										if (dataobj.isWiseMonster() && dataobj.regenMp < 3 && dataobj.magics.Count > 0) {
											itemIndex = randIdx;
										}
									} else {
										itemIndex = randIdx;
									}
								}
							}
						}
					}
					break;

					// Every entry is cast to Weapon, so the list must hold only weapons. The scan
					// keeps the strongest usable weapon above curValue, and curValue rises with
					// each pick.
					case Item.Kind.Weapon:
					{ // check if the item is worth to replace the current one.
						float curValue = 0f;

						if (dataobj.weapon != null) {
							curValue = caluclateWeaponValue(dataobj.weapon);
						}

						for (int idx = 0; idx < numberOfItems; idx++) {
							Weapon item = (Weapon)items[idx];
							int requiredLevel = item.getRequiredLevel();
							float itemValue = caluclateWeaponValue(item);
							
							// if the monster is not able to equip this item, then ignore it.
							if (dataobj.level >= requiredLevel && itemValue > curValue) {
								Monster.WeaponFamiliarLevel familiarLevel = dataobj.getWeaponFamiliarLevel(item);

								// A Favorite weapon that beats the bar ends the scan at once, even
								// if a stronger weapon comes later in the list.
								if (familiarLevel == Monster.WeaponFamiliarLevel.Favorite) {
									itemIndex = idx;
									curValue = itemValue;
									break;
								} else if (familiarLevel == Monster.WeaponFamiliarLevel.Terrible) {
									// A Terrible weapon is taken only while curValue is still 0.
									// For example, with no weapon equipped, a Terrible weapon of
									// value 5 is picked, and a later normal weapon of value 7 then
									// replaces it.
									if (curValue > 0) {
										continue;
									}
								}

								itemIndex = idx;
								curValue = itemValue;
							}
						}
					}
					break;

					// Every entry is cast to Armor. The scan picks the largest gain over the piece
					// already worn in the same slot. Because maxValueDiff starts at 0, only strict
					// improvements count.
					case Item.Kind.Armor:
					{ // check if the item is worth to replace the current one.
						float maxValueDiff = 0f;

						for (int idx = 0; idx < numberOfItems; idx++) {
							Armor item = (Armor)items[idx];
							int requiredLevel = item.getRequiredLevel();
							float itemValue = caluclateArmorValue(item);
							
							// if the monster is not able to equip this item, then ignore it.
							if (dataobj.level >= requiredLevel) {
								// An empty slot wins immediately and stops the scan. Otherwise, a
								// worn helmet worth 4 against a candidate worth 9 gives a gain of
								// 5.
								Armor curArmor = dataobj.getArmor(item.type);

								if (curArmor != null) {
									float curValue = caluclateArmorValue(curArmor);
									float valueDiff = itemValue - curValue;

									if (valueDiff > maxValueDiff) {
										itemIndex = idx;
										maxValueDiff = valueDiff;
									}
								} else {
									itemIndex = idx;
									maxValueDiff = itemValue;
									break;
								}
							}
						}
					}
					break;

					case Item.Kind.Potion:
					{
						// Unlike the other cases, this one also requires the monster's money to
						// cover the potion's actual price. The first qualifying potion in shuffled
						// order is taken.
						if (dataobj.isAbleToCarryMorePotions()) {
							for (int idx = 0; idx < numberOfItems; idx++) {
								Potion item = (Potion)items[idx];
								int required = item.getRequiredLevel();
								int price = item.getAcutalPrice();

								if (dataobj.level >= required && dataobj.money >= price) {
									if (item.isManaPotion()) {
										if (dataobj.isWiseMonster() && dataobj.regenMp < 3 && dataobj.magics.Count > 0) {
											itemIndex = idx;
											break;
										}

										// Logged for each affordable mana potion that is skipped,
										// so one call can log several times.
										log(displayName + " is not a wise monster, don't buy blue potion.");
									} else {
										itemIndex = idx;
										break;
									}
								}
							}
						}
					}
					break;
				}

				if (itemIndex >= 0) {
					Item item = items[itemIndex];
					if (dataobj.isAbleToEquipItem(item)) {
						return item;
					}
				}
			}
		} else {
			log("the monster is not actionable.");
		}

		return null;
	}

	// package
	public void showPackage() {
		// Needs a valid sprite, a scene and a stuff panel. The existing box is removed first, so
		// repeated calls replace the "package" child rather than stacking copies.
		if (isValid && gameScene != null && stuffPanel != null) {
			hidePackage();

			string spriteName = "package";
			GameObject box = MyUtils.createSpriteGameObject(spriteName);
			if (box != null) {
				stuffPanel.transform.localPosition = Vector2.zero;

				box.name = "package";
				box.transform.SetParent(stuffPanel.transform);
				// The x scale of -1 mirrors the sprite horizontally. The sorting order of one
				// above the monster draws the box in front of it.
				box.transform.localScale = new Vector2(-1f, 1f);
				box.transform.localPosition = new Vector2(0.32f, 0.27f);

				MyUtils.setSortingOrder(box, getSortingOrder() + 1);
			} else {
				logWarning("cannot create sprite object! spriteName: " + spriteName);
			}
		}
	}

	public void hidePackage() {
		if (stuffPanel != null) {
			MyUtils.removeChild(stuffPanel, "package");
		}
	}

	/// <summary>
	/// Returns true only when a counter was picked and the walk to it has started. In every other
	/// path the monster heads out after a delay, so callers must not also route it elsewhere.
	/// </summary>
	private bool readyToCheckout() { // try to checkout.
		bool bResult = false; // true: move to counter; false: cannot find counter

		if (dataobj.chosenItems.Count > 0) {
			EquipmentSprite counter = null;

			List<EquipmentSprite> checkoutCounters = gameScene.getCheckoutCounters();

			// filter out those equipments which are not available
			checkAvailableEquipmentFromList(checkoutCounters);

			if (checkoutCounters.Count > 0) {
				int idx = MyUtils.randomInt(checkoutCounters.Count);
				counter = checkoutCounters[idx];
			}

			if (counter != null) {
				targetEquipment = counter;

				moveToEquipment(targetEquipment, false);

				bResult = true;

			} else { // if there is no counter available, drop the item.
				dropAllChosenItems();
				hidePackage();

				// NoCheckout
				speak("S_SPEAK_CANNOT_CHECKOUT", PROCESS_ACTION_IN_SHOP_DELAY, true, 2.5f);
				Review.Score score = Review.Score.Bad;
				// A monster in a rush files Poor instead of Bad.
				if (dataobj.bRush) {
					score = Review.Score.Poor;
				}

				string reviewMessage = Review.generateMessageByNoCheckoutScore(score);
				addReview(score, reviewMessage);

				stop();

				delayProcess(3f, delegate() {
					showEmotion(Emotion.Disappoint);
					SoundManager.play("disappoint");

					dataobj.status = Monster.Status.Leaving;
					decideWhenArriveInShop();
				});
			}
		} else {
			// With nothing chosen there is nothing to pay for, so the monster just leaves after 1
			// second.
			delayProcess(1f, delegate() {
				dataobj.status = Monster.Status.Leaving;
				decideWhenArriveInShop();
			});
		}

		return bResult;
	}

	/// <summary>
	/// Cancels everything in progress (chosen goods, the package, equipment use, and the pending
	/// arrive-in-shop coroutine) before switching to Leaving. Stopping the coroutine keeps a
	/// delayed arrival step from running after the monster has left. Walk speed is set to 4 for the
	/// exit.
	/// </summary>
	public void forceLeaving() {
		dropAllChosenItems();
		hidePackage();

		if (bOperating) {
			stopOperating();
		}

		if (arriveInShopDelayedCoroutine != null) {
			StopCoroutine(arriveInShopDelayedCoroutine);
			arriveInShopDelayedCoroutine = null;
		}

		setWalkSpeed(4f);
		bWaitingResponse = false;
		dataobj.status = Monster.Status.Leaving;
		decideWhenArriveInShop();
	}

	/// <summary>
	/// Each item is dropped with its own sound off, and one jump sound plays for the whole batch.
	/// The list is cleared only after the foreach, because changing a List while enumerating it
	/// throws.
	/// </summary>
	public void dropAllChosenItems() {
		if (dataobj.chosenItems.Count > 0) {
			foreach (Item item in dataobj.chosenItems) {
				dropItem(item, false);
			}

			dataobj.chosenItems.Clear();

			SoundManager.playJump();
		}
	}

	/// <summary>
	/// Spawns a collectable for the item at the monster's position and makes it jump. Only the shop
	/// scene records the item in GameData as lost; the adventure scene just spawns it. Returns null
	/// for a null item or when neither scene is set.
	/// </summary>
	public CollectableItem dropItem(Item it, bool bPlaySound = true) {
		CollectableItem createdItemSprite = null;

		if (it != null) {
			if (gameScene != null) {
				GameData.instance.addLostItem(it);
				createdItemSprite = gameScene.createCollectableItem(it);
			} else if (adventureScene != null) {
				createdItemSprite = adventureScene.createCollectableItem(it);
			}

			if (createdItemSprite != null) {
				// The trigger flag is turned off as soon as the item spawns, before it jumps.
				createdItemSprite.setTriggerFlag(false);
				createdItemSprite.transform.position = transform.position;

				// The horizontal offset falls in -0.3 to 0.3, and the vertical offset comes from
				// MyUtils.random(0.3).
				float jumpOffsetX = MyUtils.randomWithin(-0.3f, 0.3f);
				float jumpOffsetY = MyUtils.random(0.3f);
				float jumpPower = 1f;

				createdItemSprite.jump(jumpOffsetX, jumpOffsetY, jumpPower);

				if (bPlaySound) {
					SoundManager.playJump();
				}
			} else {
				logWarning("cannot create collectable item!");
			}
		} else {
			logWarning("passed item parameter is null!");
		}

		return createdItemSprite;
	}

	/// <summary>
	/// A value of zero or less drops nothing and returns null. The shop scene records the gold as
	/// lost and scatters it within the given offset ranges.
	/// </summary>
	protected virtual Gold dropGold(int value, float jumpPower=1f, float offsetXRange=0.3f, float offsetYRange=0.3f, bool bPlaySoundEffect=true) {
		if (value > 0) {
			if (gameScene != null) {
				GameData.instance.addLostGold(value);
				Gold createdObj = gameScene.createLostGold(value);

				if (createdObj != null) {
					createdObj.setTriggerFlag(false);
					createdObj.transform.position = transform.position;

					float jumpOffsetX = MyUtils.randomWithin(-offsetXRange, offsetXRange);
					float jumpOffsetY = MyUtils.randomWithin(-offsetYRange, offsetYRange);

					createdObj.jump(jumpOffsetX, jumpOffsetY, jumpPower);

					if (bPlaySoundEffect) {
						SoundManager.playJump();
					}

					return createdObj;
				} else {
					logWarning("create lost gold failed!");
				}
			} else if (adventureScene != null) {
				// The adventure-scene path builds the coin itself and wires it to the adventure
				// scene. It uses jumpRandomly with jumpPower only, so the offset ranges are
				// ignored, and it plays its own sound.
				Gold g = Gold.getInstance(value);

				g.setTriggerFlag(false);

				g.adventureScene = this.adventureScene;
				g.generalScene = this.adventureScene;
				g.transform.SetParent(adventureScene.getObjectLayer());
				g.transform.position = transform.position;
				g.initSortingOrder(0);
				g.jumpRandomly(jumpPower);

				if (bPlaySoundEffect) {
					SoundManager.play("money_dropped");
				}

				return g;
			}
		}

		return null;
	}

	/// <summary>
	/// Empties the thief's chosen goods and stolen item onto the floor. It then drops a small sum
	/// with a stronger jump and a wider scatter (1.5 power, ±1 range) than an item drop, and grants
	/// the player catch experience.
	/// </summary>
	public void catchedStealing() {
		dropAllChosenItems();

		if (dataobj.stolenItem != null) {
			dropItem(dataobj.stolenItem);
			dataobj.stolenItem = null;
		}

		int money = dataobj.decideLittleMoney(50);

		dropGold(money, 1.5f, 1f, 1f);

		hidePackage();

		hideThiefIcon();

		int expValue = dataobj.getCatchThiefExp();
		getPlayer().increaseExp(expValue);
	}

	// catching a customer who gets pissed.
	// return true: still in pissed status; false: turned into normal status.
	public bool catchdPissed() {
		bool result = true;

		if (!isDangerous()) {
			// Damage is 15–30% of max HP, rounded. For example, max HP 100 with a ratio of 0.2
			// deals 20.
			float ratio = MyUtils.randomWithin(0.15f, 0.3f);
			int damage = Mathf.RoundToInt(dataobj.maxHp * ratio);

			dataobj.hp -= damage;

			result = isDangerous();

			flash();
			shaking();

			int money = dataobj.decideLittleMoney(20);
			dropGold(money, 1.5f, 1f, 1f);

			int expValue = dataobj.getCatchPissedCustomerExp();
			getPlayer().increaseExp(expValue);
		}

		return result;
	}

	/// <summary>
	/// Ejects the monster. Every equipment slot, the scene selection and the pending recommendation
	/// that point to it are cleared first, so nothing keeps a reference to a deactivated sprite. It
	/// fades out 2 seconds later.
	/// </summary>
	public void kickout() {
		deactivate();

		dropAllChosenItems();
		hidePackage();

		if (gameScene != null) {
			List<EquipmentSprite> sprites = gameScene.getEquipmentSprites();

			foreach (var sprite in sprites) {
				if (sprite.occupiedMonster == this) {
					sprite.occupiedMonster = null;
				}
			}

			if (gameScene.selectedMonster == this) {
				gameScene.selectedMonster = null;
			}

			if (gameScene.waitingRecommendMonster == this) {
				gameScene.waitingRecommendMonster = null;
			}
		}

		showEmotion(Emotion.Angry);
		SoundManager.play("angry");

		delayProcess(2f, delegate() {
			removeExtraDisplay(false);
			fadeOut(1f);
		});
	}

	// 0: no response / 1: processing / 2: moving-to-talk
	public int onResponse(MonsterSprite worker) {
		int result = 0; // no response

		if (worker != null && worker.employee != null) {
			bool bCanResponse = true;

			float distToWorker = getDistance(worker.gameObject);

			float maxTalkingDist = MAX_TALKING_DISTANCE; // 判定距離
			Vector2 targetPos = new Vector2(-9999f, -9999f); // 目的地

			// Equipment opened by a different employee blocks the response, except when the player
			// answers at a checkout counter.
			if (targetEquipment != null) { // 指定了目標設備
				if (targetEquipment.workingEmployee != null && targetEquipment.workingEmployee != worker.employee) {
					// 已被其他非本workingMonster打開
					bCanResponse = false;

					if (targetEquipment.dataobj.type == Equipment.Type.CheckoutCounter && worker.isPlayer()) {
						// 是玩家且為結帳櫃台時，強制
						bCanResponse = true;
					}
				}
			}

			if (bCanResponse) {
				// With target equipment, the range check uses the worker's distance to the
				// equipment's operate position against 0.5, not the distance to the monster. The
				// equipment is assigned to the worker before the check, even when the worker still
				// has to walk.
				if (targetEquipment != null) {
					worker.employee.setOperatingEquipment(targetEquipment);
					targetPos = targetEquipment.getOperatePos();
					distToWorker = MyUtils.getDistance(worker.transform.position, targetPos);
					maxTalkingDist = 0.5f;
				}

				if (distToWorker < maxTalkingDist) {
					worker.stop();
					worker.idle();
					processResponse(worker);
					result = 1; // processing
				} else {
					// Without target equipment, targetPos keeps its far-off sentinel of -9999,
					// -9999. If moveToTalk refuses, the result stays 0.
					if (worker.moveToTalk(this, targetPos)) {
						result = 2; // move-to-talk
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Each overload returns 999999 for a null target or an invalid sprite, so any range test
	/// against it fails.
	/// </summary>
	public float getDistance(MonsterSprite another) {
		if (another != null) {
			return getDistance(another.gameObject);
		}

		return 999999f;
	}

	public float getDistance(GameObject aObj) {
		if (aObj != null) {
			Vector3 anotherPos = aObj.transform.position;
			// The cast to Vector2 drops z, so only the x/y distance is measured.
			return getDistance((Vector2)anotherPos);
		}

		return 999999f;
	}

	public float getDistance(Vector2 anotherPos) {
		if (isValid) {
			Vector3 pos = transform.position;
			return MyUtils.getDistance(pos, anotherPos);
		}

		return 999999f;
	}

	/// <summary>
	/// Ends the waiting state and cancels the waiting timer before any work starts.
	/// bProcessingResponse is set here; for non-checkout services it is cleared again by
	/// notifyEquipmentActionDone or resetProcessingResponseFlag.
	/// </summary>
	public void processResponse(MonsterSprite worker) {
		if (gameScene == null) {
			logWarning("gameScene is null!");
			return;
		}

		bWaitingResponse = false;
		bProcessingResponse = true;

		stopCanelWaitingRoutine();

		elapsedWaitingTime = 0f;

		hideDialogue();

		if (targetEquipment != null) {
			Equipment.Type type = targetEquipment.dataobj.type;

			switch (type) {
			case Equipment.Type.CheckoutCounter:
				// processCheckout reads the same chosenItems list, so the Clear must come after
				// it.
				processCheckout(dataobj.chosenItems);
				dataobj.chosenItems.Clear();

				hidePackage();

				// Only a player worker frees the counter here.
				if (worker.isPlayer()) {
					targetEquipment.workingEmployee = null;
				}

				targetEquipment = null;

				// Checkout
				worker.speak("S_SPEAK_CHECKOUT", 1f, true, 2.5f);

				int expValue = dataobj.getCheckoutExp();

				// A non-player worker earns 30% of the experience, rounded. For example, 50
				// becomes 15.
				if (!worker.isPlayer()) {
					expValue = Mathf.RoundToInt(expValue * 0.3f); // reduce the exp player can gain
				}

				getPlayer().increaseExp(expValue);

				processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true, false);
				break;

			case Equipment.Type.Enchanter:
				processEnchant();
				break;

			case Equipment.Type.Repairer:
				processRepair(worker, false); // basic repair
				break;

			case Equipment.Type.AdvanceRepairer:
				processRepair(worker, true); // advance repair
				break;

			case Equipment.Type.Upgrader:
				processUpgrade();
				break;
			}
		} else {
			logWarning("targetEquipment is null!");
		}
	}

	/// <summary>
	/// Wraps a single item in a new list so it goes through the same checkout path.
	/// </summary>
	void processCheckout(Item aItem) {
		List<Item> itemList = new List<Item>();
		itemList.Add(aItem);
		processCheckout(itemList);
	}

	/// <summary>
	/// Runs only at a checkout counter or a vending machine. Each unsold item is charged at the
	/// equipment's price; the payment moves to the scene, updates the stats, and adds to the review
	/// total. Items the monster cannot pay for are dropped.
	/// </summary>
	void processCheckout(List<Item> itemList) {
		if (itemList != null && itemList.Count > 0) {
			if (targetEquipment != null) {
				if (targetEquipment.dataobj.type == Equipment.Type.CheckoutCounter || targetEquipment.dataobj.type == Equipment.Type.VendingMachine) {
					int totalScore = 0;
					int totalPay = 0;
					bool atLeastOneFailToPay = false;

					foreach (Item item in itemList) {
						// avoid duplicated item is sold. (some sprite is destroyed but still been stored in our collection)
						if (gameScene.isItemAlreadySold(item)) {
							logWarning("got duplicated sold item! " + item);
							continue;
						}

						int actualPrice = item.getAcutalPrice(targetEquipment.dataobj);

						if (dataobj.decreaseMoney(actualPrice, false)) {
							gameScene.increaseMoney(actualPrice);

							totalPay += actualPrice;

							GameData.instance.increaseTotalSoldItems(item);
							GameData.instance.increaseTotalEarnedMoney(actualPrice);

							// A recommended item is always fed to the monster. Any other item is
							// fed only when checkItemValue approves it.
							if (item.bRecommended || dataobj.checkItemValue(item)) {
								dataobj.feedItem(item);
							}

							int reviewVal = (int)calculateReviewScore(item);
							totalScore += reviewVal;

							gameScene.addSoldItem(item);
						} else {
							atLeastOneFailToPay = true;
							dropItem(item);
						}
					}

					if (atLeastOneFailToPay) {
						speak("S_SPEAK_CANNOT_AFFORD", 1f, true, 2.5f);
						MyUtils.setColor(dialogue, MyColor.white);
					}

					if (targetEquipment != null && targetEquipment.dataobj.type == Equipment.Type.CheckoutCounter) {
						targetEquipment.dataobj.visitCount++;
					}

					dataobj.feedAttr();

					myScene.showFlyingGainedMoney(totalPay, getHeadPos());

					// The average uses the full list count, including skipped and unpaid items,
					// and the reviewed item is any random entry. For example, scores 3 and 4 over
					// two items give 3.5, which rounds to 4.
					int numOfItems = itemList.Count;

					int rndIdx = MyUtils.randomInt(numOfItems);
					Item item0 = itemList[rndIdx];

					int handleScore = Mathf.RoundToInt((float)totalScore / (float)numOfItems);

					if (targetEquipment != null && targetEquipment.dataobj.type == Equipment.Type.CheckoutCounter) {
						// 等待結帳的耐心
						float remainTime = getWaitingRemainTime();

						if (remainTime > 14f) {
							handleScore += 1;
						} else if (remainTime < 4f) {
							handleScore -= 1;
						}
					}

					addReviewByItem((Review.Score)handleScore, item0);
				} else {
					logWarning("the equipment is not a checkout counter or a vending machine!");
				}
			} else {
				logWarning("target equipment is null!");
			}
		} else {
			log("there is no chosen item!");
		}
	}

	// ---------------------

	void processOperating() {
		if (targetEquipment != null) {
			if (operatingCoroutine != null) {
				StopCoroutine(operatingCoroutine);
			}

			operatingCoroutine = startOperating();
			StartCoroutine(operatingCoroutine);
		}
	}

	/// <summary>
	/// elapsedOperatingTime is not reset here; stopOperating and finishOperating reset it. Each
	/// loop adds one interval per pass until the total reaches 10. For example, the bookcase's
	/// 1.5-second interval runs 7 passes, ending at 10.5.
	/// </summary>
	IEnumerator startOperating() {
		if (targetEquipment != null) {
			bOperating = true;
			targetEquipment.startOperating();

			// Of the two training rooms, only the training station plays the "training" sound on
			// each attack.
			if (targetEquipment.dataobj.type == Equipment.Type.TrainingStation) {
				createHoldingWeapon(dataobj.weapon);

				float interval = getAttackInterval();

				while (elapsedOperatingTime < 10f) {
					attack();

					SoundManager.play("training");

					yield return new WaitForSeconds(interval);

					// 不用 Time.deltaTime 是為了要讓時間再慢一點.
					elapsedOperatingTime += interval;
				}
			} else if (targetEquipment.dataobj.type == Equipment.Type.WeaponTrainingRoom) {
				createHoldingWeapon(dataobj.weapon);

				float interval = getAttackInterval();

				while (elapsedOperatingTime < 10f) {
					attack();

					yield return new WaitForSeconds(interval);

					// 不用 Time.deltaTime 是為了要讓時間再慢一點.
					elapsedOperatingTime += interval;
				}
			} else if (targetEquipment.dataobj.type == Equipment.Type.Bookcase) {
				take();

				// The book animation is attached only when the prefab loads. The reading loop runs
				// either way.
				GameObject prefab = Resources.Load("Prefabs/anim_reading_book", typeof(GameObject)) as GameObject;
				if (prefab != null) {
					GameObject gobj = GameObject.Instantiate(prefab) as GameObject;
					gobj.name = "Book";
					ItemSprite its = gobj.AddComponent<ItemSprite>();
					its.setOffset(-0.45f, 0.53f);

					createHoldingItem(gobj);
				}

				float interval = 1.5f;

				while (elapsedOperatingTime < 10f) {
					SoundManager.play("turn_page");

					yield return new WaitForSeconds(interval);

					// 不用 Time.deltaTime 是為了要讓時間再慢一點.
					elapsedOperatingTime += interval;
				}
			}

			// Reached only when the loop ends naturally. Stopping the coroutine skips
			// finishOperating.
			finishOperating();
		}

		yield return null;
	}

	/// <summary>
	/// Releases the equipment without charging anything or granting progress, and clears
	/// targetEquipment. It does nothing unless this monster is the one occupying the target.
	/// </summary>
	void stopOperating() {
		if (targetEquipment != null && targetEquipment.occupiedMonster == this) {
			elapsedOperatingTime = 0f;
			bOperating = false;
			hideHoldingItem();

			string guid = targetEquipment.dataobj.guid;
			Equipment.Type type = targetEquipment.dataobj.type;
			targetEquipment.stopOperating();
			targetEquipment.occupiedMonster = null;
			targetEquipment = null;

			if (operatingCoroutine != null) {
				StopCoroutine(operatingCoroutine);
				operatingCoroutine = null;
			}
		}
	}

	/// <summary>
	/// Charges the session cost and rolls a 50% chance of progress. The cost goes to the
	/// equipment's income and GameData whether or not the roll succeeds.
	/// </summary>
	void finishOperating() {
		if (targetEquipment != null && targetEquipment.occupiedMonster == this) {
			elapsedOperatingTime = 0f;
			bOperating = false;
			hideHoldingItem();

			string guid = targetEquipment.dataobj.guid;
			Equipment.Type type = targetEquipment.dataobj.type;
			targetEquipment.stopOperating();
			targetEquipment.occupiedMonster = null;

			int cost = 0;
			bool bSuccess = false;

			if (type == Equipment.Type.TrainingStation) {
				cost = dataobj.getTraningCost();

				if (dataobj.decreaseMoney(cost, false)) {
					if (MyUtils.chance(50)) {
						bSuccess = true;

						// Progress is 3–7% of the experience still needed for the next level. For
						// example, 1000 needed with a ratio of 0.05 grants 50.
						int diffExp = dataobj.getTotalNextLvDiffExp();
						float ratio = MyUtils.randomWithin(0.03f, 0.07f);
						int gain = Mathf.RoundToInt(diffExp * ratio);

						increaseExp(gain);
					}

					targetEquipment.dataobj.income += cost;
					GameData.instance.increaseTotalEarnedMoney(cost);
				} else {
					logWarning("should not happen this.");
				}
			} else if (type == Equipment.Type.WeaponTrainingRoom) {
				cost = dataobj.getTraningWeapoonCost();

				if (dataobj.weapon != null && dataobj.decreaseMoney(cost, false)) {
					if (MyUtils.chance(50)) {
						bSuccess = true;

						// Familiarity grows by 1,000,000 × 0.005–0.01, that is 5000 to 10000
						// points.
						float ratio = MyUtils.randomWithin(0.005f, 0.01f);
						int value = Mathf.RoundToInt(1000000f * ratio);

						dataobj.increaseWeaponFamiliar(dataobj.weapon.type, value);
					}

					targetEquipment.dataobj.income += cost;
					GameData.instance.increaseTotalEarnedMoney(cost);
				} else {
					logWarning("should not happen this.");
				}
			} else if (type == Equipment.Type.Bookcase) {
				cost = dataobj.getTraningMagicCost();

				if (dataobj.decreaseMoney(cost, false)) {
					if (MyUtils.chance(50)) {
						int prevNumOfMagics = dataobj.magics.Count;
						
						// Even after the coin flip succeeds, the session counts as a success only
						// if a magic is actually learned.
						Magic.Type magicType = dataobj.attemptLearnMagic();
						if (magicType != Magic.Type.Unknown) {
							bSuccess = true;

							Vector2 pos = getHigherHeadPos();
							string msg = MyUtils.getString("S_LEARNED_MAGIC");
							myScene.showFlyingText(msg, pos, 36, MyColor.purple);
						}
					}

					targetEquipment.dataobj.income += cost;
					GameData.instance.increaseTotalEarnedMoney(cost);
				} else {
					logWarning("should not happen this.");
				}
			}

			targetEquipment = null;

			if (bSuccess) {
				showEmotion(Emotion.Happy);
			} else {
				showEmotion(Emotion.Disappoint);
				SoundManager.play("disappoint");
			}

			if (cost > 0) {
				gameScene.increaseMoney(cost);
				myScene.showFlyingGainedMoney(cost, getHigherHeadPos());
			}

			// Marks the visit as having shopped, then queues the next action in the shop.
			dataobj.bDidShopping = true;
			processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true, false);
		} else {
			logWarning("there is no target equipment.");
		}
	}

	/// <summary>
	/// Finishes a service the monster was waiting on. It frees the equipment, clears the waiting
	/// and processing flags, shows Happy or Talking depending on the result, and queues the next
	/// shop action.
	/// </summary>
	public void notifyEquipmentActionDone(bool result) {
		if (targetEquipment != null && targetEquipment.occupiedMonster == this) {
			targetEquipment.occupiedMonster = null;
		}

		bWaitingResponse = false;
		bProcessingResponse = false;
		targetEquipment = null;

		dataobj.bDidShopping = true;

		if (result) {
			showEmotion(Emotion.Happy);
		} else {
			showEmotion(Emotion.Talking);
		}


		processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY, true, false);
	}

	/// <summary>
	/// Thieves and angry customers never train. Training also needs a level below 99 that
	/// isLevelExceed allows, and enough money for the training cost.
	/// </summary>
	bool isAbleToTraining() {
		if (dataobj.isThief() || dataobj.isPissedCustomer()) {
			return false;
		}

		if (!dataobj.isLevelExceed() && dataobj.level < 99) {
			int price = dataobj.getTraningCost();
			return (dataobj.money >= price);
		}

		return false;
	}

	bool isAbleToTrainingWeapon() {
		if (dataobj.isThief() || dataobj.isPissedCustomer()) {
			return false;
		}

		// Needs an equipped weapon that is not broken, with familiarity below Favorite in enum
		// order, and enough money for the session.
		if (dataobj.weapon != null && dataobj.weapon.durability > 0) {
			Monster.WeaponFamiliarLevel familiarLevel = dataobj.getEquippedWeaponFamiliarLevel();
			if (familiarLevel < Monster.WeaponFamiliarLevel.Favorite) {
				int price = dataobj.getTraningWeapoonCost();
				return (dataobj.money >= price);
			}
		}

		return false;
	}

	bool isAbleToReadBook() {
		if (dataobj.isThief() || dataobj.isPissedCustomer()) {
			return false;
		}

		// Needs a positive intelligence growth, at least one magic left to learn, and the reading
		// cost.
		if (dataobj.growInte > 0f && !dataobj.hasLearnedAllMagic()) {
			int price = dataobj.getTraningMagicCost();
			return (dataobj.money >= price);
		}

		return false;
	}

	// ---------------------

	bool isAbleToEnchant() {
		if (dataobj.isThief() || dataobj.isPissedCustomer()) {
			return false;
		}

		int money = dataobj.money;

		Weapon w = dataobj.weapon;
		if (w != null) {
			// The weapon and each armor piece are checked separately against the full amount of
			// money. One piece with spent capacity under 10, a learned prototype and an affordable
			// cost is enough.
			if (w.getAttrConsumedCapacity() < 10) {
				int price = w.getEnchantCost();
				if (money >= price && w.isLearnedPrototype()) {
					return true;
				}
			}
		}

		foreach (Armor armor in dataobj.armors.Values) {
			if (armor != null) {
				if (armor.getAttrConsumedCapacity() < 10) {
					int price = armor.getEnchantCost();
					if (money >= price && armor.isLearnedPrototype()) {
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// When enchanting is possible, it opens the monster's info dialog in Enchant mode. Otherwise
	/// it reports failure at once through notifyEquipmentActionDone.
	/// </summary>
	void processEnchant() {
		if (gameScene != null && isAbleToEnchant()) {
			gameScene.showMonsterInfo(dataobj, ItemInfoDialog.Mode.Enchant);

			hideDialogue();
		} else {
			log("can't enchant!");

			notifyEquipmentActionDone(false);
		}
	}

	bool isAbleToRepair() {
		if (dataobj.isThief() || dataobj.isPissedCustomer()) {
			return false;
		}

		// Only the first damaged item's repair cost is checked against the money.
		List<Item> brokenItems = dataobj.getDamagedItems();
		if (brokenItems != null && brokenItems.Count > 0) {
			int money = dataobj.money;
			Item item = brokenItems[0];
			int price = item.getRepairCost();

			return (money >= price);
		}

		return false;
	}

	void processRepair(MonsterSprite worker, bool bAdvance) {
		if (gameScene != null && isAbleToRepair()) {
			// A player worker picks the items to repair in the dialog. An employee worker is
			// handed the whole damaged list instead.
			if (worker.isPlayer()) {
				// 用戶可以自行去選擇要修復的物件
				ItemInfoDialog.Mode mode = (bAdvance ? ItemInfoDialog.Mode.AdvanceRepair : ItemInfoDialog.Mode.GeneralRepair);

				gameScene.showMonsterInfo(dataobj, mode);
			} else if (worker.employee != null) {
				List<Item> brokenItems = dataobj.getDamagedItems();
				worker.employee.readyToRepairItems(brokenItems, dataobj);
			}

			hideDialogue();
		} else {
			log("can't repair!");

			notifyEquipmentActionDone(false);
		}
	}

	bool isAbleToUpgrade() {
		if (dataobj.isThief() || dataobj.isPissedCustomer()) {
			return false;
		}

		bool bSMeverity = false;

		int money = dataobj.money;
		int playerLevel = GameData.instance.getPlayerLevel();

		Weapon w = dataobj.weapon;
		if (w != null) {
			// Items at level 10 or above cannot be upgraded. The monster and the player must both
			// reach ten times the current item level; for example, a level 3 weapon needs level
			// 30. The next-level prototype must also be learned and the cost affordable.
			if (w.level < 10) {
				int requiredLevel = w.level * 10;

				if (dataobj.level >= requiredLevel && playerLevel >= requiredLevel) {
					int price = w.getUpgradeCost();
					bool bLearned = Item.isLearnedPrototype(w.kind, (int)w.type, w.level + 1);

					if (money >= price && bLearned) {
						return true;
					} else if (bSMeverity) {
						log("monster's money is not enough");
					}
				} else if (bSMeverity) {
					log("monster or player's level is not enough");
				}
			}
		}

		foreach (Armor armor in dataobj.armors.Values) {
			if (armor != null) {
				if (armor.level < 10) {
					int requiredLevel = armor.level * 10;

					if (dataobj.level >= requiredLevel && playerLevel >= requiredLevel) {
						int price = armor.getUpgradeCost();
						bool bLearned = Item.isLearnedPrototype(armor.kind, (int)armor.type, armor.level + 1);

						if (money >= price && bLearned) {
							return true;
						} else if (bSMeverity) {
							log("monster's money is not enough");
						}
					} else if (bSMeverity) {
						log("monster or player's level is not enough");
					}
				}
			}
		}

		return false;
	}

	void processUpgrade() {
		if (gameScene != null && isAbleToUpgrade()) {
			gameScene.showMonsterInfo(dataobj, ItemInfoDialog.Mode.Upgrade);

			hideDialogue();
		} else {
			logWarning("can't upgrade!");

			notifyEquipmentActionDone(false);
		}
	}

	public void resetProcessingResponseFlag() {
		bProcessingResponse = false;
	}

	/// <summary>
	/// Starts at Normal and adjusts for familiarity, filled slots, level gap and quality. It then
	/// scales by the item's main attribute factor, rounds, and clamps the result between Poor and
	/// Excellent.
	/// </summary>
	Review.Score calculateReviewScore(Item purchasedItem) {
		Review.Score score = Review.Score.Normal;
		
		float factor = purchasedItem.mainAttrFactor;

		if (purchasedItem.kind == Item.Kind.Weapon) {
			Weapon theWeapon = (Weapon)purchasedItem;

			Monster.WeaponFamiliarLevel familiarLevel = dataobj.getWeaponFamiliarLevel(theWeapon);
			if (familiarLevel == Monster.WeaponFamiliarLevel.Favorite) {
				score = Review.Score.Excellent;
			} else if (familiarLevel == Monster.WeaponFamiliarLevel.Terrible) {
				score = Review.Score.Poor;
			}

			// Buying a weapon while none is equipped raises satisfaction by one step.
			if (dataobj.weapon == null) {
				score += 1; // no weapon! thus purchased item increase satisfaction
			}
		} else if (purchasedItem.kind == Item.Kind.Armor){
			Armor theArmor = (Armor)purchasedItem;

			Armor armor = dataobj.getArmor(theArmor.type);
			if (armor == null) {
				score += 1; // no armor! thus purchased item increase satisfaction
			}
		}

		int level = purchasedItem.level;
		if (purchasedItem.kind == Item.Kind.Potion) {
			level *= 2; // 藥水的等級要乘2來看
		}

		// The monster's level tier is level/10 + 1. For example, level 35 gives 4, so an item of
		// level 2 or lower, or a potion of level 1 (doubled to 2), is a gap of 2 and costs one
		// step.
		int levelDiff = (dataobj.level / 10 + 1) - level;
		if (levelDiff >= 2) {
			score -= 1; // reduce one satisfaction score
		}

		// special case
		if (purchasedItem.quality == Item.Quality.Epic) {
			score += 2;
		} else if (purchasedItem.quality == Item.Quality.Rare) {
			score += 1;
		}

		// The scaled score is rounded with Mathf.RoundToInt. For example, an underlying value of 3
		// with a factor of 1.2 becomes 4.
		Review.Score result = (Review.Score)Mathf.RoundToInt((float)score * factor);

		if (result > Review.Score.Excellent) {
			result = Review.Score.Excellent;
		} else if (result < Review.Score.Poor) {
			result = Review.Score.Poor;
		}
		
		return result;
	}
}
