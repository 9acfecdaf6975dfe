using UnityEngine;

// a story told by StoryScene; GameData remembers which ones were shown
public class StoryView : MonoBehaviour {

	public enum Index {
		Begin = 0,
		Final,
	}

	public Index index = Index.Begin;

	// the final story (shown by the scene's showStory) ends with a click: the end's credits follow
	void Update() {
		if (index == Index.Final && Input.GetButtonDown("Fire1")) {
			gameObject.SetActive(false);
			GameManager.Instance.changeScene("TheEndScene");
		}
	}
}
