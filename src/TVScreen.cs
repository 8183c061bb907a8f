/*
 * Clicking the screen presses the action button, but only when Persistence reports the current
 * track as unlocked.
 */
using UnityEngine;

public class TVScreen : MonoBehaviour
{
    Game game;
    // Use this for initialization
    void Start()
    {
        game = Game.instance;
    }

    void OnMouseDown()
    {
        bool unlocked = Persistence.IsThingUnlocked(game.tracks[game.trackIndex].trackID);
        if (unlocked)
        {
            GUIController.instance.TapActionButton(false);
        }
    }
}
