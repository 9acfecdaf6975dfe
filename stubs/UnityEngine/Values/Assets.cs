// Stands in for Unity: the asset types the game only loads and passes on (no audio data, no animation data).
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; protected set; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
	}

	// keeps the clip replacements by the original clip's name
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimationClip this[string name]
		{
			get => overrides.TryGetValue(name, out AnimationClip c) ? c : null;
			set => overrides[name] = value;
		}
	}
}
