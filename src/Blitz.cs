/*
 * Flashes a Light to maxIntensity when triggered, then fades it linearly to zero.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class Blitz : MonoBehaviour
{
	public bool trigger;
	Light light;

	[Space(10)]
	public float maxIntensity = 8;
	public float decayTime = 0.5f;

	void Start()
	{
		light = GetComponent<Light>();
	}

	void Update()
	{
		// Decay runs before the trigger check, so the flash frame shows full maxIntensity; the
		// rate empties a full flash in decayTime, e.g. 8 / 0.5 = 16 per second.
		light.intensity = Mathf.MoveTowards(light.intensity, 0, maxIntensity * Time.deltaTime / decayTime);
		if (trigger)
		{
			trigger = false;
			light.intensity = maxIntensity;
		}
	}

	/// <summary>
	/// Only sets the flag; the intensity jump happens in Update.
	/// </summary>
	public void Flash()
	{
		trigger = true;
	}
}
