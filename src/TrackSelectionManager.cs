/*
 * Steps game.trackIndex forward or back with wraparound and rebuilds the scene for the new track.
 * UpdateTrackModel clears ghosts, hides the car and pickup objects and shows only the chosen
 * track, and UpdateTrackGUI shows the level number and refreshes the action button.
 */
using UnityEngine;

public class TrackSelectionManager : MonoBehaviour
{
    public Game game;

    public GUIController gui;

    public TextMesh textLabel;

    public TitleWheelSpin tvCamera;

    // Use this for initialization
    void Start()
    {
    }

    void OnEnable()
    {
        UpdateTrackGUI();
    }

    public void PreviousTrack()
    {
        // Adding the length before the modulo keeps the result non-negative: index 0 with 3 tracks
        // gives 2.
        game.trackIndex = (game.trackIndex - 1 + game.tracks.Length) % game.tracks.Length;

        game.sound.click.Play();

        UpdateTrackModel();
        UpdateTrackGUI();
        tvCamera.RotateAxis(10);
    }

    public void NextTrack()
    {
        game.trackIndex++;
        game.trackIndex %= game.tracks.Length;

        game.sound.click.Play();

        UpdateTrackModel();
        UpdateTrackGUI();
        tvCamera.RotateAxis(-10);
    }

    public void UpdateTrackGUI()
    {
        int index = game.trackIndex;
        int page = 1 + index;
        string str = "LEVEL ";
        // Level 1 gets an extra space, giving "LEVEL  1", matching the space ScoreDisplay puts
        // before a digit 1.
        if (page == 1)
        {
            str += " ";
        }
        str += page;
        textLabel.text = str;

        gui.UpdateActionButtonAppearance();
    }

    public void UpdateTrackModel()
    {
        for (int i = 0; i < game.ghosts.Count; ++i)
        {
            TrashMan.despawn(game.ghosts[i].gameObject);
        }
        game.ghosts.Clear();

        game.car.gameObject.SetActive(false);
        for (int i = 0; i < game.car.carModels.Length; ++i)
        {
            game.car.carModels[i].SetActive(false);
        }
        for (int i = 0; i < gui.cars.Length; ++i)
        {
            gui.cars[i].actualCar.gameObject.SetActive(false);
        }
        game.pickupManager.gameObject.SetActive(false);
        // Runs after trackIndex has changed, so it hides the mascots of the newly chosen track.
        foreach (GameObject mascot in game.tracks[game.trackIndex].conditionMascots)
        {
            mascot.SetActive(false);
        }
        game.holeInTheGround.SetActive(false);
        game.ghostsSpawned = 0;

        for (int i = 0; i < game.tracks.Length; ++i)
        {
            game.tracks[i].gameObject.SetActive(i == game.trackIndex);
        }

        game.scoreDisplay.SetTimerText(true);


        // Grayscale on the TV camera marks a locked track.
        gui.tvCameraGrayscale.enabled = !Persistence.IsThingUnlocked(game.tracks[game.trackIndex].trackID);
    }
}
