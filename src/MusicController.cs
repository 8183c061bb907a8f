/*
 * Shapes the music from game state each frame. A high-pass filter thins the sound when the car is
 * slow or damaged, pitch sinks with car life after game over, and pitch turns negative while
 * rewinding, so the clip plays backwards.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
    Game game;
    AudioSource source;
    AudioHighPassFilter highpass;

    public float pitch = 1;
    public int maxHighpassFrequency = 3000;
    // Use this for initialization
    void Start()
    {
        game = Game.instance;
        source = GetComponent<AudioSource>();
        highpass = GetComponent<AudioHighPassFilter>();
    }

    // Update is called once per frame
    void Update()
    {
        if (highpass)
        {
            if (game.paused)
            {
                highpass.cutoffFrequency = maxHighpassFrequency;
            }
            else
            {
                // InverseLerp(0.3, 0, speed) is 1 at standstill and 0 from speed 0.3 upward;
                // squared and added to lost life, it picks the cutoff. Example: speed 0.15 with
                // life 1 gives 0.25, about 751 Hz with the default maximum.
                highpass.cutoffFrequency = Mathf.MoveTowards(
                    highpass.cutoffFrequency,
                    Mathf.Lerp(1,
                               maxHighpassFrequency,
                               Mathf.Pow(
                                            Mathf.InverseLerp(0.3f,
                                                              0,
                                                              game.car.actualSpeed
                                                       ), 2) + (1 - game.car.life)
                               ), Time.deltaTime * maxHighpassFrequency * 2);
            }
        }

        if (game.gameOver)
        {
            source.pitch = Mathf.MoveTowards(source.pitch, pitch * game.car.life, Time.deltaTime / (game.car.life > 0.1f ? 1 : 3));
        }
        else
        {
            source.pitch = pitch;
        }
        source.pitch = Mathf.Abs(source.pitch) * (game.rewinding ? -1 : 1);
    }
}
