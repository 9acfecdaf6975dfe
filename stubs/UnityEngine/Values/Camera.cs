// Stands in for Unity: Camera - orthographic, looking along +z, converting between screen pixels and world units.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static Camera cached;

		// the first active Camera; when there is none, a "Main Camera" is made and kept across scenes
		public static Camera main
		{
			get
			{
				if (cached != null && cached.isActiveAndEnabled) return cached;
				cached = null;
				// Any enabled Camera is taken here, whatever its tag; Unity's Camera.main only
				// returns a camera tagged "MainCamera" and gives null when there is none.
				foreach (GameObject go in Engine.ActiveObjects())
				{
					Camera c = go.getStrict(typeof(Camera)) as Camera;
					if (c != null && c.enabled) return cached = c;
				}
				GameObject cam = new GameObject("Main Camera");
				cam.tag = "MainCamera";
				cam.transform.position = new Vector3(0f, 0f, -10f);
				DontDestroyOnLoad(cam);
				return cached = cam.AddComponent<Camera>();
			}
		}

		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float aspect => (float)Screen.width / Screen.height;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.30f, 0.47f, 0f);

		float unitsPerPixel => 2f * orthographicSize / Screen.height;

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / unitsPerPixel + Screen.width / 2f, (w.y - c.y) / unitsPerPixel + Screen.height / 2f, w.z - c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
		public Vector3 WorldToViewportPoint(Vector3 w) { Vector3 s = WorldToScreenPoint(w); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }

		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
	}
}
