// Stand-ins for the Standard Assets screen effects (UnityStandardAssets.ImageEffects): this stand-in
// has no renderer, so they are Behaviours that only hold what the scripts set.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Grayscale : MonoBehaviour
	{
		public float rampOffset;
	}

	public class NoiseAndScratches : MonoBehaviour { }
}
