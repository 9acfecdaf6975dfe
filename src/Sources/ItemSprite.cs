/*
 * Shows an item held by a monster sprite and mirrors it across its holder when it turns to face
 * right. While shining is on, it spawns shine animations at random spots over the item.
 */
using UnityEngine;

public class ItemSprite : MyObject {
	public Item dataobj;

	public MonsterSprite master;
	protected float offsetX;
	protected float offsetY;
	protected bool bFaceRight;

	protected bool bShining;
	private float timeElapsed;
	/// <summary>
	/// Seconds between shine bursts; each burst shows two effects half a second apart.
	/// </summary>
	private float SHINING_INTERVAL = 2;

	protected override void Update() {
		base.Update();
		if (bShining)
		{
			timeElapsed += Time.deltaTime;
			if (timeElapsed > SHINING_INTERVAL)
			{
				timeElapsed -= SHINING_INTERVAL;
				showShineEffect();
				delayProcess(0.5f, () => {
					showShineEffect();
				});
			}
		}
	}
	
	public void shining()
	{
		bShining = true;
		// Starting the timer below zero delays the first burst by up to another half second beyond
		// the interval.
		timeElapsed = -MyUtils.random(0.5f);
	}
	
	public void unshining()
	{
		bShining = false;
	}

	/// <summary>
	/// Flips only from facing left: it negates the x scale and reflects the position across the
	/// holder's x, so an item at 3 with its holder at 5 moves to 7. It needs master to be set and
	/// returns whether a flip took place.
	/// </summary>
	public virtual bool flipHorizontalAsRight()
	{
		if (!bFaceRight)
		{
			bFaceRight = true;
			Vector2 scale = transform.localScale;
			scale.x *= -1;
			transform.localScale = scale;
			
			Vector2 pos = transform.position;
			Vector2 posMaster = master.gameObject.transform.position;
			float distance = posMaster.x - pos.x;
			pos.x += distance * 2;
			transform.position = pos;
			return true;
		}
		return false;
	}
	public void setOffset(float x, float y)
	{
		offsetX = x;
		offsetY = y;
	}
	
	public Vector2 getOffset()
	{
		return new Vector2(offsetX, offsetY);
	}
	
	public bool isFacingRight()
	{
		return bFaceRight;
	}

	public void showShineEffect()
	{
		Vector2 pos = Vector2.zero;
		Vector2 boundary = MyUtils.getBoundarySize(this);
		float ratio = 0.7f;
		// Centres the random point on the sprite and shrinks its spread to 70 percent of the
		// bounds.
		pos.x = (boundary.x / 2 - MyUtils.random(boundary.x)) * ratio;
		pos.y = (boundary.y / 2 - MyUtils.random(boundary.y)) * ratio;
		showShineEffect(pos);
	}

	public void showShineEffect(Vector2 pos)
	{
		GameObject prefab = Resources.Load("Prefabs/Shine Animation", typeof(GameObject)) as GameObject;
		if (prefab != null)
		{
			GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.SetParent(transform);
			go.transform.localPosition = pos;
			
			// The effect is drawn one sorting step above the item so it shows on top, and it is
			// parented to the item so it moves with it.
			int order = getSortingOrder();
			go.setSortingOrder(order + 1);
		}
	}
}
