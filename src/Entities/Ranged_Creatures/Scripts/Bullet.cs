/*
 * Projectile that flies in a straight line from a shooter toward a target and reports a hit
 * through a callback. getInstance loads the prefab for the type, parents it to the current scene's
 * effect layer, rotates it toward the destination and starts a linear tween. When the tween
 * completes, onStopped decides whether the target was hit, plays the stone hit effect and calls
 * onHitCB. It then fades out or destroys the bullet after destroySelfDelay.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class Bullet : MonoBehaviour {
	
	public enum Type {
		Unknown			= 0,
		Arrow,
		Crossbow_Arrow,
		Fireball,
		IceArrow,
		PoisonCloud,
		HealingBolt,
		Swarm,
		Stone,
	}

	public const int TOTAL_TYPE = 6;
	
	public Type type = Type.Unknown;

	public GameObject shooter;

	public MonsterSprite target;

	public delegate void onHitDelegate(Bullet bullet);
	public onHitDelegate onHitCB;

	/// <summary>
	/// bSkipCheckDistance makes every arrival count as a hit, whatever the target's distance.
	/// </summary>
	public float custVal;
	public bool bSkipCheckDistance;

	public float speed = 1f;

	public float destroySelfDelay = 0.3f;

	public bool bDoFadeOutWhenHit = true;

	/// <summary>
	/// Returns null and logs when the prefab for the type is not found.
	/// </summary>
	public static Bullet getInstance(Bullet.Type type, Vector2 fromPos, Vector2 toPos, 
	                                 GameObject shooter, MonsterSprite target, onHitDelegate callback) {
		string prefabName = getPrefabName (type);
		GameObject prefab = MyUtils.getPrefab (prefabName);
		if (null != prefab) {
			GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
			obj.transform.SetParent(scene.getEffectLayer());
			Bullet bullet = obj.GetComponent<Bullet>();
			bullet.type = type;
			bullet.shooter = shooter;
			bullet.target = target;
			bullet.onHitCB = callback;
			float angle = MyUtils.getAngle(toPos, fromPos);
			bullet.transform.rotation = Quaternion.Euler(0, 0, angle);
			bullet.move(fromPos, toPos);
			
			return bullet;
		} else {
			MyUtils.log("cannot find prefab! " + prefabName);
		}
		return null;
	}

	public static string getPrefabName(Bullet.Type type)
	{
		string name = null;
		switch(type) {
		case Type.Arrow:
			name = "bullet_arrow";
			break;
		case Type.Crossbow_Arrow:
			name = "bullet_crossbow_arrow";
			break;
		case Type.Fireball:
			name = "bullet_fireball";
			break;
		case Type.IceArrow:
			name = "bullet_ice_arrow";
			break;
		case Type.PoisonCloud:
			name = "bullet_poison_cloud";
			break;
		case Type.HealingBolt:
			name = "bullet_healing_bolt";
			break;
		case Type.Swarm:
			name = "bullet_swarm";
			break;
		case Type.Stone:
			name = "bullet_stone";
			break;
		}
		return name;
	}
	
	/// <summary>
	/// Facing right is a 180° turn about the Y axis, which mirrors the sprite.
	/// </summary>
	protected void changeDirection(bool bRight){
		if(bRight) {
			transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		}
		else{
			transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// The prefab name doubles as the sound key. Types without a prefab name play nothing.
	/// </summary>
	public void playSoundEffect()
	{
		string prefabName = getPrefabName (type);
		if (!string.IsNullOrEmpty (prefabName)) {
			SoundManager.play(prefabName);
		}
	}

	/// <summary>
	/// Duration is 0.3 s per unit of distance divided by speed. A 5-unit flight at speed 1 takes
	/// 1.5 s; at speed 2 it takes 0.75 s.
	/// </summary>
	public float move(Vector2 fromPos, Vector2 toPos) {
		transform.position = fromPos;
		float duration = 0;
		float distance = MyUtils.getDistance (fromPos, toPos);
		duration = (distance * 0.3f) / speed;
		transform.DOMove (toPos, duration).SetEase(Ease.Linear).OnComplete (onStopped);
		return duration;
	}
	
	void onStopped() {
		// Without both a target and a shooter no hit is reported, but the bullet is still removed
		// below.
		if (target != null && shooter != null) {
			bool bHit = false;
			if(!bSkipCheckDistance) {
				Vector2 pos1 = this.transform.position;
				Vector2 pos2 = target.getBodyPos();
				float distance = MyUtils.getDistance(pos1, pos2);
				// A hit means the target's body is within 0.8 units of where the bullet stopped,
				// so a moving target can dodge.
				bHit = distance <= 0.8f;
			}
			else{
				bHit = true;
			}
			if(bHit) {
				playHitAnimation();
				if(null != onHitCB) {
					onHitCB(this);
				}
			}
		}
		
		//destroy itself
		float delay = destroySelfDelay;
		if(bDoFadeOutWhenHit) {
			Fade.OutAndDestroy(gameObject, delay);
		}
		else{
			Destroy (gameObject, delay);
		}
	}

	void playHitAnimation()
	{
		if (null == target) {
			return;
		}
		
		// Only stone bullets have a hit effect. It is drawn 3 orders above the target at 70%
		// opacity with a random tilt and removed after 0.1 s.
		switch (type) {
		case Type.Stone:
		{
			GameObject prefab = MyUtils.getPrefab("Stone Hit Anim");
			if(null != prefab) {
				GameObject obj = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
				obj.transform.SetParent(this.transform.parent);
				obj.transform.position = this.transform.position;
				int z = target.getSortingOrder();
				MyUtils.setSortingOrder(obj, z + 3);
				MyUtils.setOpacity(obj, 0.7f);
				float r = MyUtils.random(180f);
				obj.transform.rotation = Quaternion.Euler(0, 0, r);
				Destroy(obj, 0.1f);
			}
		}
			break;
		default:
		{
		}
			break;
		}
	}
}
