using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class MonsterSprite : MyObject {

	/// <summary>
	/// Each call loads the prefab from Resources and instantiates a new copy. It does not look for
	/// an existing child first. The copy is parented under effectPanel and given the fixed name
	/// "Whirl_Attack_Anim", so removeWhirlAttackAnimation can later find it by that name.
	/// </summary>
	public GameObject createWhirlAttackAnimation() {
		if (isValid && effectPanel != null) {
			GameObject prefab = Resources.Load("Prefabs/anim_whirl_attack_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = "Whirl_Attack_Anim";
				// The size is measured after parenting and is then used to lift the effect. Adding
				// half its height to the foot position raises its centre above the feet; with a
				// centred pivot, a height of 0.8 puts the centre 0.4 above the foot point.
				Vector2 effectSize = MyUtils.getBoundarySize(effectObj);
				effectObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				effectObj.transform.position = getFootPos() + new Vector2(0f, effectSize.y / 2f);
				// Adding 5 to the monster's own sorting order draws the effect in front of the
				// monster's sprites.
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				adjustEffectSpriteScaleAndPos(effectObj);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		// Null is returned when the sprite is not valid, when there is no effectPanel, or when the
		// prefab fails to load, so callers must check the result.
		return null;
	}
	public void removeWhirlAttackAnimation() {
		// The name passed here matches the one set in createWhirlAttackAnimation; if either name
		// changes, the other must change with it.
		removeEffectSprite("Whirl_Attack_Anim");
	}
	/// <summary>
	/// A child of effectPanel that already has objectName is reused, so repeated calls with the
	/// same name yield one aura. Callers that need two lightning auras at once must pass different
	/// names.
	/// </summary>
	public GameObject createLightningAura(string objectName = "lightning_aura") {
		if (isValid && effectPanel != null) {
			
			// Transform.Find with a plain name only matches direct children of effectPanel.
			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				// A reused aura has its world rotation reset to upright, in case the monster was
				// rotated after the aura was first made.
				existingEffetObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/lightning_aura_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				effectObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				effectObj.transform.position = getFootPos();

				// Subtracting 99 draws the aura well behind the monster. For example, a monster at
				// order 200 gets its aura at 101, while head icons on the same monster sit at 205.
				int sortingOrder = getSortingOrder() - 99;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				// This runs after position and sorting order are set, so it starts from the
				// foot-placed, upright state.
				adjustEffectSpriteScaleAndPos(effectObj);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Follows the same reuse, foot placement and behind-the-monster ordering as
	/// createLightningAura, with a different prefab.
	/// </summary>
	public GameObject createFrozenAura(string objectName = "frozen_aura") {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				existingEffetObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/frozen_aura_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				effectObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				effectObj.transform.position = getFootPos();
				
				int sortingOrder = getSortingOrder() - 99;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				adjustEffectSpriteScaleAndPos(effectObj);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// A general aura tinted with the caller's color. Reused objects keep the tint they got when
	/// they were first created; a new color is not applied on reuse.
	/// </summary>
	public GameObject createAuraAnimation(string objectName, Color color) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				existingEffetObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/aura_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				effectObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				effectObj.transform.position = getFootPos();
				
				int sortingOrder = getSortingOrder() - 99;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				MyUtils.setColor(effectObj, color);
				adjustEffectSpriteScaleAndPos(effectObj);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same as createAuraAnimation except for the prefab and a small upward shift from the feet.
	/// </summary>
	public GameObject createEffect1Animation(string objectName, Color color) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				existingEffetObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/effect1_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				effectObj.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				Vector2 pos = getFootPos();
				// Vector2 is a struct, so this shift changes only the local copy and not anything
				// getFootPos holds.
				pos.y += 0.13f;
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() - 99;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				MyUtils.setColor(effectObj, color);
				adjustEffectSpriteScaleAndPos(effectObj);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Status icons such as fear, chaos, stun, fragile and taunt go above the head at
	/// getHigherHeadPos and draw 5 in front of the monster. Unlike the auras, a reused icon keeps
	/// its rotation, and a new icon is not passed to adjustEffectSpriteScaleAndPos.
	/// </summary>
	public GameObject createFearAnimation(string objectName) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/fear_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Above-head chaos icon; the reuse and placement rules match createFearAnimation.
	/// </summary>
	public GameObject createChaosAnimation(string objectName) {
		if (isValid && effectPanel != null) {
			
			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}
			
			GameObject prefab = Resources.Load("Prefabs/chaos_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Above-head stun icon; the reuse and placement rules match createFearAnimation.
	/// </summary>
	public GameObject createStunnedAnimation(string objectName) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/stun_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Above-head fragile icon; the reuse and placement rules match createFearAnimation.
	/// </summary>
	public GameObject createFragileAnimation(string objectName) {
		if (isValid && effectPanel != null) {
			
			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}
			
			GameObject prefab = Resources.Load("Prefabs/fragile_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Above-head taunt icon; the reuse and placement rules match createFearAnimation.
	/// </summary>
	public GameObject createTauntAnimation(string objectName) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/taunt_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// The particle object is made by MyUtils at the foot position plus offset, directly under
	/// effectPanel. An offset of (0, 0.5) starts it half a unit above the feet.
	/// </summary>
	public GameObject createParticleEffect1(string objectName, Vector2 offset, Color color) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}

			Vector2 pos = getFootPos() + offset;
			GameObject effectObj = MyUtils.createParticleEffectGameObject("particle_1", pos, effectPanel.transform);
			if (effectObj != null) {
				effectObj.name = objectName;

				ParticleSystem ps = effectObj.GetComponent<ParticleSystem>();
				// The color is written to the ParticleSystem on the created object's root, so only
				// particles emitted from now on take the new start color.
				ps.startColor = color;

				return effectObj;
			} else {
				logWarning("cannot create particle effect game object!");
			}
		}
		return null;
	}

	/// <summary>
	/// Placed above the head like the other status icons, with one extra step for its Shaking
	/// component.
	/// </summary>
	public GameObject createCurseAnimation(string objectName) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/curse_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				Shaking shaking = effectObj.GetComponent<Shaking>();
				// The pivot is read after the position is assigned, so the shake moves around the
				// final placed spot. If it were read earlier, the shake would centre on the
				// prefab's starting position.
				shaking.pivotPos = effectObj.transform.localPosition;
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Same steps as createCurseAnimation, including setting the Shaking pivot after placement,
	/// with the slow prefab.
	/// </summary>
	public GameObject createSlowAnimation(string objectName) {
		if (isValid && effectPanel != null) {

			Transform existingEffetObj = effectPanel.transform.Find(objectName);
			if (existingEffetObj != null) {
				return existingEffetObj.gameObject;
			}

			GameObject prefab = Resources.Load("Prefabs/slow_anim_prefab", typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject effectObj = Instantiate(prefab) as GameObject;
				effectObj.transform.SetParent(effectPanel.transform);
				effectObj.name = objectName;
				Vector2 pos = getHigherHeadPos();
				effectObj.transform.position = pos;
				
				int sortingOrder = getSortingOrder() + 5;
				MyUtils.setSortingOrder(effectObj, sortingOrder);
				Shaking shaking = effectObj.GetComponent<Shaking>();
				shaking.pivotPos = effectObj.transform.localPosition;
				return effectObj;
			} else {
				logWarning("cannot get the prefab: " + prefab);
			}
		}
		return null;
	}

	/// <summary>
	/// Turns toward the other monster and shows an emotion. When that monster has a Player
	/// component, this one is flagged bAlly, and an adventure scene is set, this monster joins the
	/// player.
	/// </summary>
	public void talkWith(MonsterSprite monster, Emotion emotion) {
		if (isValid && monster != null && monster.transform != null) {
			face(monster);
			showEmotion(emotion);

			Player p = monster.GetComponent<Player>();
			if (p != null && bAlly && adventureScene != null) {
				// bAlly is cleared before the delayed step is scheduled, so a second talk during
				// the 2.5 second wait does not start another join.
				bAlly = false;
				assignBoss(p, false, 1f);
				p.hideDialogue();
				playSoundEffect("monster_join", false);
				delayProcess(2.5f, 
					delegate() {
						if (onJoinCB != null) {
							onJoinCB(this);
						}
						// The unlock alert is shown only when unlockCreatureType returns true. The
						// join callback runs first, either way.
						bool bUnlock = GameData.instance.unlockCreatureType(dataobj.type);
						if (bUnlock) {
							adventureScene.showUnlockMonsterAlert(dataobj.type);
						}
					});
			}
		}
	}

	public bool isAnimStatus(AnimStatus status) {
		return animStatus == status;
	}

	/// <summary>
	/// Must be called before animStatus is overwritten, because it compares the old status with the
	/// new one. Leaving Dead undoes what die set up. Leaving Idle stops the running animation
	/// coroutine and moves the sprite parts back to their base offsets.
	/// </summary>
	private void checkAnimStatus(AnimStatus nextStatus) {
		if (isValid) {
			if (nextStatus != AnimStatus.Dead && animStatus == AnimStatus.Dead) {
				restoreHeadSprite();
				if (deadShadow != null) {
					deadShadow.SetActive(false);
				}
				if (shadow != null) {
					shadow.SetActive(true);
				}
				// This clears the facing flag and the -90 degree tilt from die, so the revived
				// monster stands upright facing the default way.
				bFaceRight = false;
				transform.rotation = Quaternion.Euler(0f, 0f, 0f);
				// Only direct children of effectPanel are reset; each one is set upright in world
				// space.
				foreach (Transform ts in effectPanel.transform) {
					ts.rotation = Quaternion.Euler(0f, 0f, 0f);
				}
			}
			if (nextStatus != AnimStatus.Idle && animStatus == AnimStatus.Idle) {
				stopCurrAnimation();
				resetSpriteDisplayLocation();
			}
		}
	}

	/// <summary>
	/// Head, custom object and stuff panel go back to their parent's origin. The t-shirt goes back
	/// to TSHIRT_OFFSET rather than zero.
	/// </summary>
	private void resetSpriteDisplayLocation() {
		if (head != null) {
			head.transform.localPosition = Vector2.zero;
		}
		if (tshirt != null) {
			tshirt.transform.localPosition = TSHIRT_OFFSET;
		}
		if (custobj != null) {
			custobj.transform.localPosition = Vector2.zero;
		}
		if (stuffPanel != null) {
			stuffPanel.transform.localPosition = Vector2.zero;
		}
	}

	/// <summary>
	/// Shows the take pose at once, then switches to idle after the delay.
	/// </summary>
	public virtual void takeAndIdle(float delay = DEFAULT_WALK_INTERVAL) {
		take();
		delayProcess(delay, idle);
	}
	public void playBecomeStrongerAnim() {
		StartCoroutine(_processBecomeStrongerAnim());
	}
	/// <summary>
	/// Alternates the take pose and the standing pose five times, waiting one interval after each,
	/// then ends on take. With an interval of 0.2 that is 2.0 seconds of flashing. stand(false)
	/// keeps the extra display between poses.
	/// </summary>
	public IEnumerator _processBecomeStrongerAnim() {
		float interval = DEFAULT_WALK_INTERVAL;
		for (int i = 0; i < 5; i++) {
			take();
			yield return new WaitForSeconds(interval);
			stand(false);
			yield return new WaitForSeconds(interval);
		}
		take();
	}

	/// <summary>
	/// Virtual so a subclass can name a different object. processWhirl uses the result when
	/// characterPanel is null.
	/// </summary>
	public virtual GameObject getMainSpriteObject() {
		if (body != null) {
			return body;
		}
		return null;
	}

	/// <summary>
	/// Reapplies every sprite layer from the current data. changeMainSprite leaves the body on its
	/// walk_1 frame, so a monster in Take is put back into its take frame at the end.
	/// </summary>
	public void restoreSprites() {
		changeMainSprite();
		changeHeadSprite();
		loadCustSprite();
		loadTshirt();
		hideDeadFace();
		hideMoneyEyes();

		if (animStatus == AnimStatus.Take) {
			take();
		}
	}

	/// <summary>
	/// The sprite comes from the employee's data when this is an employee, from the boss's data
	/// when it is a fake with a boss, and otherwise from its own data. The tint always comes from
	/// its own data, with alpha set from opacity.
	/// </summary>
	private void loadCustSprite() {
		if (custobj != null) {
			Sprite spr = null;

			if (isEmployee()) {
				spr = employee.dataobj.getCustSprite();
			} else if (bFake && boss != null) {
				spr = boss.dataobj.getCustSprite();
			} else {
				spr = dataobj.getCustSprite();
			}

			if (spr != null) {
				MyUtils.changeSprite(custobj, spr);

				Color imgColor = dataobj.getDisplayColor();
				imgColor.a = opacity;
				MyUtils.setColor(custobj, imgColor);

				custobj.SetActive(true);
			} else {
				// Without a custom sprite the object is hidden rather than left showing an old
				// image.
				custobj.SetActive(false);
			}
		}
	}
	/// <summary>
	/// The t-shirt is always activated, but it is only recolored when GameData.instance exists. The
	/// logo sprite is replaced only when one is found, so a missing logo leaves the previous one in
	/// place.
	/// </summary>
	public void loadTshirt() {
		if (tshirt != null) {
			tshirt.SetActive(true);

			Color tshirtColor = Color.white;
			if (GameData.instance != null) {
				tshirtColor = GameData.instance.getTshirtColor();
				MyUtils.setColor(tshirt, tshirtColor);
			}

			Sprite logoSpr = dataobj.getTshirtLogoSprite();
			if (logoSpr != null) {
				MyUtils.changeSprite(tshirtLogo, logoSpr);
			}
		}
	}

	/// <summary>
	/// Builds the name as filename + "-head", and adds "_" + style unless isBoss(true) holds. With
	/// filename "orc" and style 2 that gives "orc-head_2"; a boss gets "orc-head". changeHeadSprite
	/// always adds the style.
	/// </summary>
	private void restoreHeadSprite() {
		if (head != null) {
			string headSpriteName = dataobj.getFilename() + "-head";
			if (!dataobj.isBoss(true)) {
				headSpriteName = headSpriteName + "_" + dataobj.style;
			}
			Sprite spriteAni = MyUtils.getSpriteFromSheet(headSpriteName, "monsters_atlas");
			MyUtils.changeSprite(head, spriteAni);
			
			Color imgColor = dataobj.getDisplayColor();
			imgColor.a = opacity;
			MyUtils.setColor(head, imgColor);
		}
		hideDeadFace();
	}

	/// <summary>
	/// Does nothing unless isAlive(false) holds. The animator is turned off so the walk_1 frame set
	/// by changeMainSprite stays on screen. Employees also get t-shirt frame 1.
	/// </summary>
	public void stand(bool bRemoveExtraDisplay = true) {
		if (!isAlive(false)) {
			return;
		}

		checkAnimStatus(AnimStatus.Stand);
		animStatus = AnimStatus.Stand;
		if (bRemoveExtraDisplay) {
			removeExtraDisplay(false);
		}
		changeMainSprite();
		if (animator != null) {
			animator.enabled = false;
		}

		if (isEmployee()) {
			changeTshirtSprite(1);
		}
	}

	/// <summary>
	/// Play("idle", -1, 0f) restarts the idle state from its first frame. The animator is then
	/// enabled so the clip runs.
	/// </summary>
	public void idle() {
		if (!isAlive(false)) {
			return;
		}
		checkAnimStatus(AnimStatus.Idle);
		animStatus = AnimStatus.Idle;
		removeExtraDisplay(false);
		// Clears a pending trigger that matches the current state, so it does not fire again after
		// the switch to idle.
		resetAnimatorTrigger();
		if (animator != null) {
			animator.Play("idle", -1, 0f);
			animator.enabled = true;
		}

		if (isEmployee()) {
			changeTshirtSprite(1);
		}
	}

	private void stopCurrAnimation() {
		if (currAnimCoroutine != null) {
			StopCoroutine(currAnimCoroutine);
			currAnimCoroutine = null;
		}
	}

	/// <summary>
	/// Returns early, logging a warning, when isAlive(false) is false. Otherwise it clears the
	/// frozen effect and sets the "walk" trigger on a freshly enabled animator.
	/// </summary>
	public void walk() {
		if (!isAlive(false)) {
			logWarning("the monster is still alive, can't process...");
			return;
		}
		checkAnimStatus(AnimStatus.Walk);
		animStatus = AnimStatus.Walk;
		removeExtraDisplay(false);
		removeFrozenEffect();
		resetAnimatorTrigger();

		if (animator != null) {
			animator.SetTrigger("walk");
			animator.enabled = true;
		}

		if (isEmployee()) {
			changeTshirtSprite(1);
		}
	}

	/// <summary>
	/// Shows the static "-take" body frame. The animator is disabled so its clips do not overwrite
	/// that frame. Employees switch to t-shirt frame 2.
	/// </summary>
	public virtual void take() {
		if (!isAlive(false)) {
			return;
		}
		checkAnimStatus(AnimStatus.Take);
		animStatus = AnimStatus.Take;
		removeExtraDisplay(false);
		changeBodypartSprite(dataobj.getFilename() + "-take");

		if (animator != null) {
			animator.enabled = false;
		}

		if (isEmployee()) {
			changeTshirtSprite(2);
		}
	}

	/// <summary>
	/// When the data has no head image, the head object is destroyed and the field is set to null.
	/// Later calls and the null checks elsewhere then skip the head. The method returns true only
	/// when a head sprite was applied.
	/// </summary>
	protected bool changeHeadSprite() {
		if (!dataobj.hasHeadImage()) {
			if (head != null) {
				head.SetActive(false);
				// The object is hidden first because Unity's Destroy only takes effect at the end
				// of the frame.
				Destroy(head);
			}
			head = null;
		} else {
			string headSpriteName = dataobj.getFilename() + "-head";
			headSpriteName = headSpriteName + "_" + dataobj.style;
			return changeBodypartSprite(head, headSpriteName);
		}

		return false;
	}

	protected bool changeMainSprite() {
		string spriteStr = dataobj.getFilename() + "-walk_1";
		return changeBodypartSprite(body, spriteStr);
	}

	protected bool changeBodypartSprite(string spriteName) {
		return changeBodypartSprite(body, spriteName);
	}
	/// <summary>
	/// When isShowingOrgSprite is false, the part is hidden and false is returned. Otherwise the
	/// sprite is looked up in "monsters_atlas" and tinted with the display color at the current
	/// opacity. When the lookup fails, the part stays active with its old sprite and false is
	/// returned.
	/// </summary>
	protected bool changeBodypartSprite(GameObject bodypart, string spriteName) {
		if (bodypart != null) {
			if (dataobj.isShowingOrgSprite()) {
				bodypart.SetActive(true);
			} else {
				bodypart.SetActive(false);
				return false;
			}

			Sprite spriteAni = MyUtils.getSpriteFromSheet(spriteName, "monsters_atlas");
			if (spriteAni != null) {
				MyUtils.changeSprite(bodypart, spriteAni);
				
				Color imgColor = dataobj.getDisplayColor();
				imgColor.a = opacity;
				MyUtils.setColor(bodypart, imgColor);
				return true;
			}
			return false;
		} else {
			MyUtils.logWarning("bodypart is null!");
		}
		return false;
	}

	public void initAnimator() {
		if (dataobj != null) {
			changeAnimator(dataobj.getFilename());
		}
	}

	/// <summary>
	/// Wraps the shared "monster-anim" controller in an override controller and swaps its
	/// "orc-walk", "orc-idle" and "orc-attack" clips for this monster's own clips. With filename
	/// "goblin" these are loaded from "Animations/goblin-walk", "-idle" and "-attack".
	/// </summary>
	protected void changeAnimator(string filename) {
		if (animator != null) {
			RuntimeAnimatorController controller = Resources.Load("Animations/AnimController/monster-anim", typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
			AnimatorOverrideController overrideController = new AnimatorOverrideController();
			overrideController.runtimeAnimatorController = controller;
			
			AnimationClip walkAnimClip = Resources.Load("Animations/" + filename + "-walk", typeof(AnimationClip)) as AnimationClip;
			if (walkAnimClip != null) {
				overrideController["orc-walk"] = walkAnimClip;
			}

			AnimationClip idleAnimClip = Resources.Load("Animations/" + filename + "-idle", typeof(AnimationClip)) as AnimationClip;
			if (idleAnimClip != null) {
				overrideController["orc-idle"] = idleAnimClip;
			} else {
				// Without its own idle clip, the monster idles using its walk clip.
				overrideController["orc-idle"] = walkAnimClip;
			}

			AnimationClip attackAnimClip = Resources.Load("Animations/" + filename + "-attack", typeof(AnimationClip)) as AnimationClip;
			if (attackAnimClip != null) {
				overrideController["orc-attack"] = attackAnimClip;
				// bHaveAttackAnim is only ever set to true here, never back to false.
				bHaveAttackAnim = true;
			}

			animator.runtimeAnimatorController = (RuntimeAnimatorController) overrideController;
		}
	}

	/// <summary>
	/// Reads the current state on layer 0 and resets the trigger that has the same name. This
	/// relies on the states and triggers sharing the names walk, idle and attack.
	/// </summary>
	protected void resetAnimatorTrigger() {
		if (animator != null) {
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (stateInfo.IsName("walk")) {
				animator.ResetTrigger("walk");
			}
			if (stateInfo.IsName("idle")) {
				animator.ResetTrigger("idle");
			}
			if (stateInfo.IsName("attack")) {
				animator.ResetTrigger("attack");
			}
		}
	}

	/// <summary>
	/// The frame name is filename + "-tshirt_" + spriteIdx, so index 2 on "orc" looks up
	/// "orc-tshirt_2". The color comes from GameData, with alpha set from opacity.
	/// </summary>
	protected bool changeTshirtSprite(int spriteIdx = 1) {
		if (tshirt != null) {
			string spriteName = dataobj.getFilename() + "-tshirt_" + spriteIdx;
			Sprite spriteAni = MyUtils.getSpriteFromSheet(spriteName, "monsters_atlas");
			if (spriteAni != null) {
				MyUtils.changeSprite(tshirt, spriteAni);
				
				Color imgColor = GameData.instance.getTshirtColor();
				imgColor.a = opacity;
				MyUtils.setColor(tshirt, imgColor);
				return true;
			}
			logWarning("cannot get the sprite by index: " + spriteIdx);
		}
		return false;
	}

	/// <summary>
	/// Clears extra displays, the health bar and the charge path before switching status.
	/// checkAnimStatus runs before animStatus becomes Dead. A later move to any other status undoes
	/// the dead face and shadow and the -90 degree tilt set here.
	/// </summary>
	public virtual void die(bool bChangeSortingOrder = true) {
		if (isValid) {
			removeExtraDisplay(true);
			hideHealthBar(false);
			removeChargePath();

			if (bChangeSortingOrder) {
				// Skipping this keeps the current draw order, for callers that pass false.
				initSortingOrder(SORTING_ORDER_OFFSET_DEAD);
			}
			checkAnimStatus(AnimStatus.Dead);
			animStatus = AnimStatus.Dead;

			if (animator != null) {
				animator.enabled = false;
			}
			
			showDeadFace();
			showDeadShadow();
			if (shadow != null) {
				shadow.SetActive(false);
			}

			float angle = -90f;
			transform.rotation = Quaternion.Euler(0f, 0f, angle);
		}
	}

	/// <summary>
	/// Stops movement, hides extra displays, deactivates the monster and turns off its collider
	/// before spinning. Any earlier whirl coroutine tracked in whirlCoroutine is stopped first, so
	/// the new one replaces it.
	/// </summary>
	public virtual void whirl() {
		elapsedWhirlingTime = 0f;
		stop();
		removeExtraDisplay(true);
		deactivate();
		disableCollider();

		if (whirlCoroutine != null) {
			StopCoroutine(whirlCoroutine);
		}
		whirlCoroutine = processWhirl();
		StartCoroutine(whirlCoroutine);
	}

	/// <summary>
	/// Loops until the coroutine is stopped from outside. Every PERIOD_CALL_INTERVAL it turns
	/// characterPanel, or the main sprite when there is no panel, by a random angle around the
	/// anchor point.
	/// </summary>
	private IEnumerator processWhirl() {
		float interval = PERIOD_CALL_INTERVAL;

		if (shadow != null) {
			shadow.SetActive(false);
		}
		while (true) {
			int angle = MyUtils.randomInt(360);
			Vector2 anchorPoint = calculateAnchorPoint();
			GameObject targetObj = null;
			if (characterPanel != null) {
				targetObj = characterPanel;
			} else {
				targetObj = getMainSpriteObject();
			}
			if (targetObj != null) {
				targetObj.transform.RotateAround(anchorPoint, Vector3.forward, angle);
				// Rotating around a point also moves the object; resetting localPosition to (0, 1)
				// throws that movement away, so only the spin remains.
				targetObj.transform.localPosition = new Vector2(0f, 1f);
			}
			yield return new WaitForSeconds(interval);
		}
	}
}
