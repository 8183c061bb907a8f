/*
 * Flickers a Light by scaling its color toward black. At random intervals a new intensity target
 * is drawn. Each frame intensity is blended toward that target, and the color becomes that
 * fraction of the color recorded in Start.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightFlicker : MonoBehaviour
{
	Game game;
	Light light;
	Color initialColor;

	[Range(0, 1)]
	public float minIntensity;

	[Range(0, 1)]
	public float maxIntensity;

	float intensity;
	float intensityTarget;

	public float intensityDampen;

	public float minInterval;
	public float maxInterval;
	float nextFlickerTime;

	void Start()
	{
		game = Game.instance;
		light = GetComponent<Light>();
		initialColor = light.color;
	}

	void Update()
	{
		// Exit if the light was converted into an emissive texture
		if (!light) return;

		// Flicker
		if (Time.time > nextFlickerTime)
		{
			// nextFlickerTime starts at 0, so the first Update draws a target at once.
			intensityTarget = UnityEngine.Random.Range(minIntensity, maxIntensity);
			nextFlickerTime = Time.time + UnityEngine.Random.Range(minInterval, maxInterval);
		}

		// Target comes first, so a higher intensityDampen keeps more of the old value: dampen 10
		// and a 0.02 s frame give 0.8 × target + 0.2 × old; at a factor of 1, intensity stops
		// changing.
		intensity = Mathf.Lerp(intensityTarget, intensity, intensityDampen * Time.deltaTime);

		// Only update color if it has changed
		if (intensity != intensityTarget)
		{
			light.color = Color.Lerp(Color.black, initialColor, intensity);
		}
	}
}
