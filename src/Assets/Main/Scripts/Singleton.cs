using UnityEngine;

// The one object of T: found in the scene or made on first use, and kept across scenes.
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

	private static T _instance;

	public static T Instance {
		get {
			// Unity's null check also catches a destroyed instance, which is then found or made
			// again.
			if (_instance == null) {
				_instance = (T)FindObjectOfType(typeof(T));
				if (_instance == null) {
					GameObject go = new GameObject(typeof(T).Name);
					_instance = go.AddComponent<T>();
				}
				// only a root object can be kept
				if (_instance.transform.parent == null) {
					DontDestroyOnLoad(_instance.gameObject);
				}
			}
			return _instance;
		}
	}
}
