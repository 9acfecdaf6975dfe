using UnityEngine;

// a story told by StoryScene; GameData remembers which ones were shown
public class StoryView : MonoBehaviour {

	public enum Index {
		Begin = 0,
		Final,
	}

	public Index index = Index.Begin;
}
