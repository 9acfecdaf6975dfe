// Stands in for Unity: the built-in components (renderers, colliders, Animator, AudioSource, ParticleSystem, TextMesh ...)
// holding their values only (no drawing, no physics, no sound), the inspector attributes, and text enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	#region attributes
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	#endregion

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public class Font : Object { }
	public class Material : Object
	{
		public Color color = Color.white;
		public Material() { }
		public Material(Material source) { color = source.color; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public Material material = new Material();
		/// <summary>
		/// Renderer bounds here are an empty box at the transform position; Unity gives the
		/// world-space box around what is drawn.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = sprite == null ? Vector3.zero : new Vector3(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit, 0);
				return new Bounds(transform.position, Vector3.Scale(s, transform.lossyScale));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	// the game's sprite mask is a third-party one with a size and updateSprites()
	public class SpriteMask : Renderer
	{
		public Sprite sprite;
		public Vector2 size;
		public void updateSprites() { }
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}
	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public Collider2D() { Physics2D.colliders.Add(this); }
		public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);
		public bool OverlapPoint(Vector2 point) => bounds.Contains(point);
	}
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		public override Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.Scale(size, transform.lossyScale));
	}
	public class PolygonCollider2D : Collider2D { }

	public struct AnimatorStateInfo
	{
		internal string name;
		public float normalizedTime { get; internal set; }
		/// <summary>
		/// length is always 1 s here; Unity reports the length of the state's clip.
		/// </summary>
		public float length => 1f;
		public bool IsName(string n) => name != null && (n == name || n == "Base Layer." + name);
	}

	// keeps its parameters and the last played state; the state's normalized time grows with time (length 1 s)
	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		string state;
		float stateStart;

		public void Play(string stateName) => Play(stateName, -1, 0f);
		public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; stateStart = Time.time - normalizedTime; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
			new AnimatorStateInfo { name = state, normalizedTime = state == null ? 0f : (Time.time - stateStart) * speed };
		/// <summary>
		/// A trigger is only stored: no controller runs and no transition fires, so the state
		/// changes only through Play. In Unity, transitions consume triggers and switch states.
		/// </summary>
		public void SetTrigger(string name) => parameters[name] = true;
		public void ResetTrigger(string name) => parameters[name] = false;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
	}

	// holds its clip and settings; "playing" lasts the clip's length (no sound comes out)
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time;
		public bool loop;
		float playStart = -1f;
		public bool isPlaying => playStart >= 0 && clip != null && (loop || Time.time - playStart < clip.length / Math.Max(Math.Abs(pitch), 0.01f));
		public void Play() { playStart = Time.time; }
		public void Stop() { playStart = -1f; }
	}

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		bool playing;
		/// <summary>
		/// isPlaying stays true until Stop; in Unity a non-looping system stops by itself once its
		/// particles are done.
		/// </summary>
		public bool isPlaying => playing;
		public void Play() => playing = true;
		public void Stop() => playing = false;
	}

	public class TextMesh : Component
	{
		public string text;
		public TextAlignment alignment;
		public TextAnchor anchor;
		public Color color = Color.white;
		public int fontSize;
		public float characterSize = 1f;
		public Font font;
	}

	// the game's Gradient is a UI gradient effect component (two colours), not Unity's colour gradient
	public class Gradient : Behaviour
	{
		public Color color1 = Color.white, color2 = Color.black;
	}
}
