/*
 * Confines a playing, looping AudioSource to a sub-range of its clip given as fractions of its
 * samples; each frame a playhead outside [start, end) is shifted by whole loop lengths back
 * inside.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceCustomLoop : MonoBehaviour
{
	public AudioSource source;
	[Range(0, 1)]
	public float start;

	[Range(0, 1)]
	public float end;

	void Awake()
	{
		source = GetComponent<AudioSource>();
	}

	void Update()
	{
		if (source && source.clip && source.isPlaying && source.loop)
		{
			// Example: a 1000-sample clip with start 0.25 and end 0.75 gives s = 250, e = 750 and
			// length 500, so a playhead at 800 moves to 300.
			int s = Mathf.FloorToInt(start * source.clip.samples);
			int e = Mathf.CeilToInt(end * source.clip.samples);
			int length = e - s;
			// When end is not past start the length is zero or negative and the playhead is left
			// alone.
			if (length > 0)
			{
				while (source.timeSamples < s)
				{
					source.timeSamples += length;
				}
				while (source.timeSamples >= e)
				{
					source.timeSamples -= length;
				}
			}
		}
	}
}
