/*
 * Drives one clickable land tile on the map: it starts hidden under two fog layers, hands taps to
 * the map scene after short delays, and drops its fog when unlocked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LandSprite : MonoBehaviour {
	private const float FOG_SCALE = 1.4f;
	
	/// <summary>
	/// Set in Start from the scene singleton; the click path reads it.
	/// </summary>
	private MapScene mapScene;
	public int index;
	public Land dataobj;
	/// <summary>
	/// The pending click coroutine, kept so a new tap can stop the previous one before starting its
	/// own.
	/// </summary>
	private IEnumerator tmpCoroutine;

	public override string ToString()
	{
		return dataobj.ToString();
	}

	public LandSprite copy()
	{
		LandSprite clone = Instantiate<LandSprite>(this);
		return clone;
	}

	/// <summary>
	/// The tile is made fully transparent and its label hidden, while both fog children are
	/// enlarged by FOG_SCALE and shown nearly opaque.
	/// </summary>
	void Awake () {
		//fog
		gameObject.setOpacity(0);
		Transform tf_text = this.transform.FindChild("text");
		tf_text.gameObject.SetActive(false);
		
		float scale = FOG_SCALE;
		
		Transform tf_fog = this.transform.FindChild("fog");
		tf_fog.transform.localScale = new Vector2(scale, scale);
		tf_fog.gameObject.setOpacity(0.9f);
		tf_fog.gameObject.SetActive(true);

		Transform tf_fog2 = this.transform.FindChild("fog 2");
		tf_fog2.transform.localScale = new Vector2(scale, scale);
		tf_fog2.gameObject.setOpacity(0.9f);
		tf_fog2.gameObject.SetActive(true);
	}

	// Use this for initialization
	void Start () {
		mapScene = MapScene.instance;
	}

	void OnMouseDown()
	{   
		// Checks run 0.1 seconds after the press; a tap over the GUI or while a popup is showing
		// is dropped.
		MyUtils.delayProcess(0.1f, () => {
			bool bShowingPopup = mapScene.isShowingPopupDlg();
			if (!MyUtils.isClickingGUI() && !bShowingPopup)
			{
				if (dataobj != null)
				{
					if (tmpCoroutine != null)
					{
						this.StopCoroutine(tmpCoroutine);
					}
					tmpCoroutine = processMouseDown();
					this.StartCoroutine(tmpCoroutine);
				}
				else
					MyUtils.logError("there is no dataobj!");
			}
		});
	}

	private IEnumerator processMouseDown()
	{   
		// After a further short wait, a tap that became a map drag, or a tap on a locked land,
		// never reaches didTouchLand.
		yield return new WaitForSeconds(0.03f);
		if (!mapScene.isDraggingMap())
		{
			if (dataobj.bLocked)
			{
				yield break;
			}
			if (!mapScene.isDraggingMap())
			{
				mapScene.didTouchLand(this);
			}
		}
	}

	/// <summary>
	/// Clears the lock flag and hides both fog layers; the tile's own opacity is left unchanged.
	/// </summary>
	public void unlock()
	{
		dataobj.bLocked = false;

		Transform tf_fog = this.transform.FindChild("fog");
		tf_fog.gameObject.SetActive(false);

		Transform tf_fog2 = this.transform.FindChild("fog 2");
		tf_fog2.gameObject.SetActive(false);
	}
}
