/*
 * Plays a random clip from the list with a random pitch spread, never repeating the previous clip
 * when there are several; ticking test in the inspector plays once.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomSoundTrigger : MonoBehaviour
{
    AudioSource source;

    public AudioClip[] clips;

    [Range(0,50)]
    public float variationPercent;

    public bool test;

    int lastTriggeredClipIndex = -1;

    public float pitchMultiplier = 1;


	// Use this for initialization
	void Start ()
    {
        source = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (test)
        {
            test = false;
            Play();
        }
    }


    public void Play()
    {
        if (!source)
        {
            return;
        }
        if (clips.Length > 0)
        {
            if (clips.Length == 1)
            {
                lastTriggeredClipIndex = 0;
            }
            else if (lastTriggeredClipIndex < 0)
            {
                lastTriggeredClipIndex = Random.Range(0, clips.Length);
            }
            else
            {
                // An offset from 1 to Length-1 always lands on a different index: with 3 clips and
                // the last at 2, the result is 0 or 1.
                lastTriggeredClipIndex = (lastTriggeredClipIndex + Random.Range(1, clips.Length)) % clips.Length;
            }

            source.clip = clips[lastTriggeredClipIndex];

            if (source.clip)
            {
                // The range is symmetric as a ratio: 20 percent gives 0.8 to 1.25, and the 0 to 50
                // limit keeps the upper bound at most 2.
                source.pitch = Random.Range(1 - 0.01f * variationPercent, 1 / (1 - 0.01f * variationPercent)) * pitchMultiplier;

                source.Play();
            }
        }
    }
}
