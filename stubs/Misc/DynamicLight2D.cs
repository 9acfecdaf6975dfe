// Stands in for the DynamicLight2D plug-in: a 2D light whose radius the game sets (nothing is drawn).
using UnityEngine;

namespace DynamicLight2D
{
	public class DynamicLight : MonoBehaviour
	{
		public float LightRadius;
	}
}
