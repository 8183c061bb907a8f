/*
 * Spins the object about its local x axis at spinSpeed degrees per second.
 */
using UnityEngine;

public class CircularSaw : MonoBehaviour
{
	public float spinSpeed = 180;

	void Update()
	{
		transform.Rotate(spinSpeed * Time.deltaTime, 0, 0);
	}
}
