/*
 * A poison pool hazard. getInstance loads the PoisonPool prefab from Resources, instantiates it
 * and binds it to the current AdventureScene, or returns null if the prefab is missing. Each
 * periodCall adds the tick to a timer and, every 0.3 seconds, may spawn a bubble at a random point
 * inside the pool's polygon. process poisons each valid, attackable monster passed in and adds it
 * to victims.
 */
using UnityEngine;

public class PoisonPool : NatureObject
{
	private const float CREATRE_BUBBLE_INTERVAL = 0.3f;
	private const int CREATE_BUBBLE_CHANCE = 40;
	
	public GameObject body;
	private float createBubbleElapsedTime = 0;

	public static PoisonPool getInstance()
	{
		string nameobj = NatureObject.Type.PoisonPool.ToString();
		GameObject objres = Resources.Load("Prefabs/"+nameobj, typeof(GameObject)) as GameObject;
		if(objres != null)
		{
			GameObject go = GameObject.Instantiate(objres) as GameObject;
			go.SetActive(true);
			go.name = nameobj;
			PoisonPool poisonPool = go.GetComponent<PoisonPool>();
			poisonPool.scene = AdventureScene.instance;
			return poisonPool;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Ignores z and pins the pool and its body to -32767 so they draw beneath other sprites;
	/// bubbles use -32766 to sit just above.
	/// </summary>
	public override void setSortingOrder(int z)
	{
		base.setSortingOrder(-32767);
		MyUtils.setSortingOrder(body, -32767);
	}
	
	public override void setPosition(Vector2 pos)
	{
		transform.position = pos;
	}

	public override void periodCall(float interval)
	{
		base.periodCall(interval);
		
		createBubbleElapsedTime += interval;
		
		if(createBubbleElapsedTime >= CREATRE_BUBBLE_INTERVAL)
		{
			// The timer resets whether or not the roll succeeds, so a bubble is tried at most once
			// per interval.
			createBubbleElapsedTime = 0;
			
			if(MyUtils.chance(CREATE_BUBBLE_CHANCE))
			{
				Vector2 pos = MyUtils.getRandomPosWithinPolygon(gameObject);
				createBubble(pos);
			}
		}
	}
	
	public override void process(MonsterSprite ms)
	{
		if(ms.isValid && ms.isAttackable)
		{
			if(!ms.isPoisoned)
			{
				// The sound plays only for a monster that is not yet poisoned; the poison is
				// applied either way.
				SoundManager.play("poisoned", 0, true);
			}

			ms.poison(-1);

			victims.Add(ms);
		}
	}
	
	private GameObject createBubble(Vector2 pos)
	{
		string nameobj = "Bubble";
		GameObject objres = Resources.Load("Prefabs/" + nameobj, typeof(GameObject)) as GameObject;
		if(objres != null)
		{
			GameObject go = GameObject.Instantiate(objres) as GameObject;
			go.SetActive(true);
			go.name = nameobj;
			go.transform.SetParent(transform);
			go.transform.position = pos;
			MyUtils.setSortingOrder(go, -32766);
			
			return go;
		}
		else
		{
			return null;
		}
	}
}
