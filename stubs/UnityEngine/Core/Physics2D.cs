// Stands in for Unity's 2D physics as far as triggers go (no forces, no collision response, no rotation): each frame
// after FixedUpdate, each pair of enabled box or circle Collider2Ds on active objects, one of them a trigger, gets
// OnTriggerEnter2D on both objects in the first frame they overlap, OnTriggerStay2D while they do, OnTriggerExit2D
// when they part (or one is disabled or destroyed).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float d = 2f * radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
				return new Bounds(transform.TransformPoint(offset), new Vector3(d, d, 0));
			}
		}
	}

	static class Physics2D
	{
		internal static List<Collider2D> colliders = new List<Collider2D>();	// every one made
		static List<KeyValuePair<Collider2D, Collider2D>> contacts = new List<KeyValuePair<Collider2D, Collider2D>>();

		internal static void step()
		{
			colliders.RemoveAll(c => c.destroyed || (c.go != null && c.go.destroyed));
			var live = colliders.Where(c => (c is BoxCollider2D || c is CircleCollider2D) && c.enabled && c.go != null && c.go.activeInHierarchy).ToList();
			var now = new List<KeyValuePair<Collider2D, Collider2D>>();
			// each trigger against every other collider (a pair of triggers once)
			for (int i = 0; i < live.Count; i++)
				if (live[i].isTrigger)
					for (int j = 0; j < live.Count; j++)
						if (j != i && !(live[j].isTrigger && j < i) && live[i].go != live[j].go && overlap(live[i], live[j]))
							now.Add(new KeyValuePair<Collider2D, Collider2D>(live[i], live[j]));
			var before = contacts;
			contacts = now;
			foreach (var p in before) if (!now.Any(q => same(p, q))) send(p, "OnTriggerExit2D");
			foreach (var p in now) send(p, before.Any(q => same(p, q)) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
		}

		// a box (half size h) or a circle (radius r): the gap between the boxes grown by both radii
		static bool overlap(Collider2D a, Collider2D b)
		{
			Bounds ba = a.bounds, bb = b.bounds;
			float ra = a is CircleCollider2D ? ba.extents.x : 0f, rb = b is CircleCollider2D ? bb.extents.x : 0f;
			Vector2 ha = ra > 0 ? Vector2.zero : (Vector2)ba.extents, hb = rb > 0 ? Vector2.zero : (Vector2)bb.extents;
			float dx = Mathf.Max(0f, Mathf.Abs(ba.center.x - bb.center.x) - Mathf.Abs(ha.x) - Mathf.Abs(hb.x));
			float dy = Mathf.Max(0f, Mathf.Abs(ba.center.y - bb.center.y) - Mathf.Abs(ha.y) - Mathf.Abs(hb.y));
			return dx * dx + dy * dy <= (ra + rb) * (ra + rb);
		}

		static bool same(KeyValuePair<Collider2D, Collider2D> p, KeyValuePair<Collider2D, Collider2D> q) =>
			(ReferenceEquals(p.Key, q.Key) && ReferenceEquals(p.Value, q.Value)) || (ReferenceEquals(p.Key, q.Value) && ReferenceEquals(p.Value, q.Key));

		// to the behaviours of each object, the other's collider
		// (a blank area the handler asks for a game component has none: it is not made one, as on a placeholder elsewhere)
		internal static bool sending;
		static void send(KeyValuePair<Collider2D, Collider2D> p, string message)
		{
			sending = true;
			foreach (var (self, other) in new[] { (p.Key, p.Value), (p.Value, p.Key) })
				if (self.go.activeInHierarchy)
					foreach (MonoBehaviour mb in self.go.components.OfType<MonoBehaviour>().ToArray())
						if (!mb.destroyed && self.go.activeInHierarchy) Engine.call(mb, message, other);
			sending = false;
		}
	}
}
