/*
 * A breakable barrel placed in a scene. getInstance loads and instantiates the barrel prefab,
 * wires up the scene references, then calls init, which may turn the barrel explosive. initContent
 * uses one roll to pick at most one kind of loot, and explosive barrels get more items and a
 * better chance of rare results. open only acts when the base opening succeeds. It then plays
 * effects and, for an explosive barrel, hurts and knocks back nearby monsters and the player, or
 * passes the blast to the mirror scene when there is no adventure scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class Barrel : OpenableObject
{
	public const int AVG_CONTENT_COUNT = 2;
	/// <summary>
	/// The barrel becomes explosive when the init roll is below this value.
	/// </summary>
	public const int EXPLOSION_CHANCE = 10;	// percentage

	public enum Type {
		Normal,
		Explosion
	}

	public Type type;

	public static Barrel getInstance(MyScene aScene) {
		GameObject p = Resources.Load ("Prefabs/Barrel", typeof(GameObject)) as GameObject;
		if (p != null) {
			GameObject g = GameObject.Instantiate (p);
			g.name = "Barrel";
			Barrel sp = g.GetComponent<Barrel> ();
			sp.advScene = AdventureScene.instance;
			sp.scene = aScene;

			sp.init();

			return sp;
		} else {
			return null;
		}
	}

	void init() {
		// type keeps its default (Normal) unless this roll falls below EXPLOSION_CHANCE.
		int dice = MyUtils.randomInt (100);
		if (dice < EXPLOSION_CHANCE) {
			type = Type.Explosion;
		}
	}

	override public void initContent() {
		int contentCount = AVG_CONTENT_COUNT;
		int dice = MyUtils.randomInt(100);
		int specialChanceIncreaseValue = 0;
		if (type == Barrel.Type.Explosion) {
			contentCount += 2;
			specialChanceIncreaseValue += 3;
		}
		// Each branch is tested in turn, so only one loot kind is made. For a roll of 23, a Normal
		// barrel passes the 22 check and gets 2 ores, while an explosive barrel, whose thresholds
		// are shifted by 3, stops at 25 and gets 4 woods. A Normal barrel gets nothing on rolls of
		// 52 and up.
		if (dice < 2+specialChanceIncreaseValue) {
			generateRandomSpecialMaterial ();
		} else if (dice < 7+specialChanceIncreaseValue) {
			generateGolds(1, true);
		} else if (dice < 22+specialChanceIncreaseValue) {
			generateWoods (contentCount, true);
		} else if (dice < 37+specialChanceIncreaseValue) {
			generateOres (contentCount, true);
		} else if (dice < 52+specialChanceIncreaseValue) {
			generateHerbs (contentCount, true);
		}
		// This runs even when no branch matched and the contents stay empty.
		setupContents ();
	}

	override public bool open(bool bAutoDestroy=true) {
		// Sound, animation and explosion happen only when the base open reports success.
		if (base.open ()) {
			SoundManager.play ("wood_debris");

			if (GetComponent<Animator>() != null) {
				GetComponent<Animator>().enabled = true;
			}

			if (type == Barrel.Type.Explosion) {
				GameObject p = MyUtils.getPrefab ("explosion3_prefab", false);
				if (p != null) {
					GameObject g = Object.Instantiate (p, Vector3.zero, Quaternion.identity) as GameObject;
					g.transform.SetParent (transform.parent);
					g.transform.position = transform.position;
					// The effect is placed one sorting step above the barrel so that it draws in
					// front of it.
					MyUtils.setSortingOrder (g, MyUtils.getSortingOrder (this) + 1);
				}
				SoundManager.play ("explosion2");

				// let monster jumping away
				if (advScene != null) {
					Vector2 start = getCenterBottomPos ();
					Player player = getPlayerCB();
					// This copies the scene's monster list, so adding the player does not change
					// the scene's own list.
					List<MonsterSprite> tmpTargetList = new List<MonsterSprite>(advScene.getMonsters ());
					tmpTargetList.Add(player);
					tmpTargetList = MonsterSprite.getTargetsWithinFromList(tmpTargetList, start, 1);
					// let monsters in the area of this ground jumping away to where it should be.
					foreach (MonsterSprite s in tmpTargetList) {
						if (s.isAttackable) {
							// The damage is 10–20% of max HP. For example, maxHp 200 with a factor
							// of 0.15 gives 30.
							float minLifePercentage = MyUtils.randomWithin(0.1f, 0.2f);
							int damageVal = Mathf.RoundToInt(s.dataobj.maxHp*minLifePercentage);
							s.hurtByNature(damageVal);
							s.jumpFromPos(start, 2f, 1f);
						}
					}
				} else if (MirrorScene.instance != null) {
					// Without an adventure scene, the mirror scene handles the explosion.
					MirrorScene.instance.barrelExplode (this);
				}
			}

			return true;
		} else {
			return false;
		}
	}

	override public Vector2 getSize (){
		Vector2 size = MyUtils.getSpriteActualSize (this);
		// A zero size is only logged and is still returned to the caller.
		if (size.x == 0 || size.y == 0) {
			MyObject.logWarning ("the size is incorrect! " + this + ", size: " + size);
		}
		return size;
	}

	override public Vector2 getOpenPos(bool bFromLeft) {
		Vector2 p0 = base.getOpenPos(bFromLeft);
		float dX = 0.15f;
		// The open position moves 0.15 further out on the side the opener approaches from.
		p0.x += (bFromLeft ? -dX : dX);
		return p0;
	}

	public bool hasContent(){
		// This is true once initContent/setupContents has left at least one item in contents.
		return (contents.Count > 0);
	}
}
