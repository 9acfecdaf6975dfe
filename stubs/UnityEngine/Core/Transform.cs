// Stands in for Unity: UnityEngine.Transform and RectTransform (hierarchy, local/world values; world = parent position + parent rotation * (parent scale * local)).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		internal Vector3 lpos;
		internal Quaternion lrot = Quaternion.identity;
		internal Vector3 lscale = Vector3.one;

		internal virtual void copyTo(Transform t)
		{
			t.go = go; t._parent = _parent; t.children = children; t.lpos = lpos; t.lrot = lrot; t.lscale = lscale;
			if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = t;
			foreach (Transform c in children) c._parent = t;
		}

		public Vector3 localPosition { get { return lpos; } set { lpos = value; } }
		public Quaternion localRotation { get { return lrot; } set { lrot = value; } }
		public Vector3 localScale { get { return lscale; } set { lscale = value; } }
		public Vector3 localEulerAngles { get { return lrot.eulerAngles; } set { lrot = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return _parent == null ? lpos : _parent.TransformPoint(lpos); }
			set { lpos = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? lrot : _parent.rotation * lrot; }
			set { lrot = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale => _parent == null ? lscale : Vector3.Scale(_parent.lossyScale, lscale);
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		static float inv(float s) => s == 0 ? 0 : 1 / s;
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			return Vector3.Scale(new Vector3(inv(s.x), inv(s.y), inv(s.z)), Quaternion.Inverse(rotation) * (p - position));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void Translate(Vector3 t) => Translate(t, Space.Self);
		public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.Self ? TransformDirection(t) : t; }
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) lrot = lrot * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) lrot = lrot * q;
			else rotation = q * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent) || ReferenceEquals(p, this)) return;
			for (Transform t = p; t != null; t = t._parent) if (t == this) return;
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				lscale = new Vector3(ws.x * inv(ps.x), ws.y * inv(ps.y), ws.z * inv(ps.z));
			}
			if (go.activeInHierarchy != was) Engine.activationChanged(go, !was);
		}
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public int GetSiblingIndex() => _parent == null ? Engine.objects.Where(o => o.transform._parent == null).ToList().IndexOf(go) : _parent.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			// Root objects keep their order here, unlike Unity, which reorders root objects within
			// the scene.
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Math.Max(0, Math.Min(index, _parent.children.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null); }

		// Find by name or path; a name not there gives a new blank placeholder child of that name
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform c = t.children.FirstOrDefault(x => x.go.name == part && !x.go.destroyed);
				if (c == null)
				{
					c = new GameObject(part, true, t is RectTransform).transform;
					c.SetParent(t, false);
				}
				t = c;
			}
			return t;
		}
		public Transform FindChild(string n) => Find(n);

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);

		internal override void copyTo(Transform t)
		{
			base.copyTo(t);
			if (t is RectTransform r) { r.sizeDelta = sizeDelta; r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot; }
		}

		// kept simple: the anchored position is the local position
		public Vector2 anchoredPosition { get { return new Vector2(lpos.x, lpos.y); } set { lpos = new Vector3(value.x, value.y, lpos.z); } }
		Vector2 parentSize => _parent is RectTransform p ? p.rect.size : Vector2.zero;
		public Rect rect
		{
			get
			{
				Vector2 s = sizeDelta + Vector2.Scale(anchorMax - anchorMin, parentSize);
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}
	}
}
