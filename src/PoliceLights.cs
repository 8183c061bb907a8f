/*
 * While flipping is set, mirrors flipThis along the chosen axes once per flippingInterval seconds
 * by negating those scale components and toggling flip.
 */
using UnityEngine;

public class PoliceLights : MonoBehaviour
{
	public bool flipping;
	public bool flip;
	public float flippingInterval = 100;
	public Transform flipThis;
	public bool x;
	public bool y;
	public bool z;
	private float elapsed;

	private void Update()
	{
		if (!flipping) return;
		elapsed += Time.deltaTime;
		if (elapsed > flippingInterval)
		{
			// Subtracting rather than resetting keeps the leftover time so the period stays
			// steady; several intervals passing in one frame still produce one flip.
			elapsed -= flippingInterval;
			flip = !flip;
			Vector3 scale = flipThis.localScale;
			if (x) scale.x *= -1;
			if (y) scale.y *= -1;
			if (z) scale.z *= -1;
			flipThis.localScale = scale;
		}
		
	}
}
