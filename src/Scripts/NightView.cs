/*
 * Hides its own game object as soon as it starts.
 */
using UnityEngine;

public class NightView : MonoBehaviour {
	[Range(0f, 1f)] public float percent;
	Color color;
	
	void Awake() {
		color = MyUtils.getColor(gameObject);
	}
	
	void Start () {
		updateDisplay();
	}
	    
	public void updateDisplay() {
		gameObject.SetActive(false);
	}
}
