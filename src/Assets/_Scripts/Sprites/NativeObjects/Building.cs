/*
 * Base class for placeable structures that expire after a working duration and can be dragged
 * while temporary. Awake fetches the scene, sets HP and hooks the click callback. Start launches a
 * 0.1 s timer and marks the building temporary, which makes it draggable and tinted.
 * consumeMaterials deducts the required materials from GameData and records each amount in
 * consumedMatDic. destroySelf returns those amounts if the building is still temporary, and it
 * runs when the timer passes getWorkingDuration or when hurt drops HP to zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public abstract class Building : MyObject {
	public enum Type {
		Unknown		= 0,
		Wall,
		Tower,
	}

	private const float PERIOD_CALL_INTERVAL = 0.1f;

	public MyObject clickableObj;

	public Type type = Type.Unknown;
	
	protected bool bTemporary = true;

	Vector2 orgPos = Vector2.zero;
	
	protected int hp;

	protected AdventureScene scene;

	protected float elapsedTime = 0f;
	
	protected IEnumerator periodCallCoroutine = null;
	
	/// <summary>
	/// Amounts actually taken from the player per material type. restoreMaterails gives back
	/// exactly these amounts.
	/// </summary>
	Dictionary<ItemMaterial.Type, int> consumedMatDic = new Dictionary<ItemMaterial.Type, int>();

	public abstract Color getTempColor();
	public abstract Color getPresentColor();

	public abstract void initHp();

	public abstract Dictionary<ItemMaterial.Kind, int> getReqMaterails();
	public abstract void showGrowlMessage();

	public abstract float getWorkingDuration();
	public abstract GameObject getPrimaryObject();

	protected override void Awake() {
		base.Awake ();
		scene = AdventureScene.instance;
		initHp();
		clickableObj.onClickCB = onClick;
	}

	protected override void Start() {
		base.Start ();
		startPeriodCall();
		setTemporary (true);
	}
	
	public void startPeriodCall(){
		stopPeriodCall();
		periodCallCoroutine = processPeriodCall(PERIOD_CALL_INTERVAL);
		StartCoroutine(periodCallCoroutine);
	}
	
	public void stopPeriodCall()
	{
		if(null != periodCallCoroutine) {
			StopCoroutine(periodCallCoroutine);
			periodCallCoroutine = null;
		}
	}
	
	IEnumerator processPeriodCall(float interval) {
		while(true) {		
			yield return new WaitForSeconds(interval);
			if(scene != null && !scene.isPaused()) {
				periodCall(interval);
			}
		}
	}

	/// <summary>
	/// Returns true while the building is still counting toward its working duration. It returns
	/// false once the building is invalid or has just been told to destroy itself.
	/// </summary>
	protected virtual bool periodCall(float interval)
	{
		if(isValid) {
			if(elapsedTime < getWorkingDuration()) {
				elapsedTime += interval;
				return true;
			}
			else {
				destroySelf(false);
			}
		}
		return false;
	}

	protected virtual void onClick(MyObject myobj)
	{
		
	}
	
	/// <summary>
	/// Coroutines are stopped first so the timer cannot call destroySelf again. Materials go back
	/// only while the building is still temporary. The object itself is removed 0.1 s later.
	/// </summary>
	protected virtual void destroySelf(bool bPlaySoundEffect) {
		StopAllCoroutines ();
		if (bTemporary) {
			restoreMaterails ();		
		}
		playSmokeAnimation(false);
		if(bPlaySoundEffect) {
			SoundManager.play("hit");
		}
		Destroy (gameObject, PERIOD_CALL_INTERVAL);
	}

	/// <summary>
	/// The smoke is scaled to the building's boundary width and drawn 4 sorting orders above it.
	/// </summary>
	public void playSmokeAnimation(bool bPlaySoundEffect = true)
	{		
		float sizeFactor = 1.0f;
		Vector2 objPlaneSize = MyUtils.getBoundarySize (this);
		float animScale = objPlaneSize.x / sizeFactor;
		
		GameObject prefab = Resources.Load ("Prefabs/anim_smoke_plume_prefab", typeof(GameObject)) as GameObject;
		if (prefab != null) {
			GameObject obj = GameObject.Instantiate (prefab);
			obj.name = "Smoke Animation";
			obj.transform.position = getSmokePosition ();
			obj.transform.localScale = new Vector2(animScale, animScale);
			MyUtils.setSortingOrder(obj, getSortingOrder() + 4);
			if(bPlaySoundEffect) {
				SoundManager.play("smoke_puff");
			}
		} else {
			logWarning("cannot get the prefab!");
		}
	}

	protected virtual Vector2 getSmokePosition()
	{
		return this.transform.position;
	}

	/// <summary>
	/// A temporary building can be dragged and uses getTempColor. A permanent one loses its
	/// Draggable and uses getPresentColor.
	/// </summary>
	public void setTemporary(bool value) {
		bTemporary = value;
		if (bTemporary) {
			makeDraggable ();
			setColor(getTempColor());
		} else {
			removeDraggable ();
			setColor(getPresentColor());
		}
	}

	public virtual void setColor(Color color)
	{
		MyUtils.setColor (this.gameObject, color);
	}

	public virtual void setOpacity(float val)
	{
		MyUtils.setOpacity (this.gameObject, val);
	}

	/// <summary>
	/// Switches the obstacle off and adds a navigation agent for 0.03 s. The agent is then removed,
	/// the obstacle is restored and the sorting order is recomputed for the new position.
	/// </summary>
	public void detectCollision() {
		PolyNavObstacle obj = GetComponent<PolyNavObstacle> ();
		obj.enabled = false;
		PolyNavAgent agent = gameObject.AddComponent<PolyNavAgent> ();
		agent.enabled = true;
		delayProcess (0.03f, () => {
			Destroy(agent);
			obj.enabled = true;
			initSortingOrder();
		});
	}

	public void disableCollision() {
		PolyNavObstacle obj = GetComponent<PolyNavObstacle> ();
		obj.enabled = false;
	}

	public void enableCollision() {
		PolyNavObstacle obj = GetComponent<PolyNavObstacle> ();
		obj.enabled = true;
	}

	public virtual void makeDraggable()
	{
		if(null == GetComponent<Draggable> ()) {
			Draggable d = gameObject.AddComponent<Draggable> ();
			d.onDragCB = this.onDrag;
			d.onDropCB = this.onDrop;
			d.onDraggingCB = this.onDragging;
		}
	}

	public virtual void removeDraggable()
	{
		Draggable d = GetComponent<Draggable> ();
		if(null != d) {
			Destroy(d);
		}
	}

	public bool isDraggable()
	{
		Draggable d = GetComponent<Draggable> ();
		return null != d;
	}

	protected virtual void onDragging(Vector2 pos) {

	}

	/// <summary>
	/// Keeps the start position and draws the building above everything at order 32000. Its
	/// obstacle is off until onDrop calls detectCollision.
	/// </summary>
	protected virtual void onDrag()
	{
		this.orgPos = this.transform.position;
		setSortingOrder(32000);
		disableCollision ();
	}
	
	protected virtual void onDrop()
	{
		bool isOK = true;
		if (isOK) {
			SoundManager.play("something_dropped");
			detectCollision ();
		} else {
			SoundManager.playError();
			transform.DOMove(orgPos, 0.3f).OnComplete(()=>{
				initSortingOrder();
			});
		}
	}

	public bool isDragging()
	{
		Draggable d = GetComponent<Draggable> ();
		if (null != d) {
			return d.isDragging ();
		}
		return false;
	}

	/// <summary>
	/// Returns true and deducts materials only if every required kind can be covered. For each
	/// kind, it walks the picked material types of that kind and records min(available, still
	/// needed) per type until the need is met. For example, a need of 5 against types holding 3 and
	/// 4 records 3, then 2. Which types are drawn first follows the dictionary's enumeration order.
	/// </summary>
	public bool consumeMaterials()
	{
		// Works on a copy, so checking the requirement changes nothing in GameData.
		Dictionary<ItemMaterial.Type, int> matDic = new Dictionary<ItemMaterial.Type, int>(GameData.instance.getPickedMaterials ());
		Dictionary<ItemMaterial.Kind, int> reqMatDic = getReqMaterails ();
		
		//check whether fits or not
		bool bFitReq = true;
		Dictionary<ItemMaterial.Kind, int>.KeyCollection keys = reqMatDic.Keys;
		foreach (ItemMaterial.Kind k in keys) {
			int v = reqMatDic[k];
			Dictionary<ItemMaterial.Type, int>.KeyCollection keys2 = matDic.Keys;
			foreach(ItemMaterial.Type t in keys2) {
				if(v > 0) {
					int v2 = matDic[t];
					ItemMaterial.Kind k2 = ItemMaterial.getKindByType(t);
					
					if(k2 == k) {
						if(v2 > 0) {
							if(v2 >= v) {
								consumedMatDic.Add(t, v);
							}
							else{
								consumedMatDic.Add(t, v2);
							}
							// v can go negative here; any value of 0 or less means this kind is
							// covered.
							v -= v2;
						}
					}
				}
				else{
					break;
				}
			}
			if(v > 0) {
				bFitReq = false;
				break;
			}
		}

		MyUtils.logDictionary<ItemMaterial.Type, int> (matDic);
		MyUtils.logDictionary<ItemMaterial.Kind, int> (reqMatDic);
		MyUtils.logDictionary<ItemMaterial.Type, int> (consumedMatDic);

		//consume materials and fly
		if (bFitReq) {
			List<ItemMaterial.Type> matList = new List<ItemMaterial.Type>();
			foreach(KeyValuePair<ItemMaterial.Type, int> kvp in consumedMatDic) {
				ItemMaterial.Type t = kvp.Key;
				int v = kvp.Value;
				GameData.instance.decreasePickedMaterial(t, v);
				matList.Add(t);
			}
			// The flying-material effect starts 0.1 s after the deduction.
			delayProcess(PERIOD_CALL_INTERVAL, ()=>{
				scene.showFlyingMaterials(matList, this.transform.position);
			});
			return true;
		} else {
			// When the requirement fails, nothing was deducted. The partial record is dropped so a
			// later destroySelf cannot hand out materials that were never taken.
			consumedMatDic.Clear ();
			showGrowlMessage ();
			return false;
		}
	}

	public void restoreMaterails()
	{
		foreach (KeyValuePair<ItemMaterial.Type, int> kvp in consumedMatDic) {
			ItemMaterial.Type t = kvp.Key;
			int v = kvp.Value;
			GameData.instance.increasePickedMaterial(t, v);
		}
	}

	public override Vector2 getCenterBottomPos ()
	{
		// Lifts the base point by half the collider height, so the reference sits at the
		// collider's middle.
		Vector2 size = MyUtils.getColliderSize (this);
		Vector2 pos = base.getCenterBottomPos ();
		pos.y += size.y / 2f;
		return pos;
	}

	/// <summary>
	/// Damage of zero or less is ignored. Reaching 0 HP destroys the building with the hit sound.
	/// </summary>
	public void hurt(int dmg)
	{
		if(dmg > 0) {
			hp -= dmg;
			if(hp <= 0) {
				destroySelf(true);
			}
		}
	}
}
