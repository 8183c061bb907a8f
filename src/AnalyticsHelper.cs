/*
 * Sends Unity Analytics custom events for session start, game over, and car or track unlocks. Each
 * static method builds a new string-to-object dictionary and fills it mostly from Persistence
 * settings and counters. The game-over event also reads from the static game reference. Each
 * method then passes the dictionary to Analytics.CustomEvent under a fixed event name and prints a
 * line to the console.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class AnalyticsHelper : MonoBehaviour
{
	/// <summary>
	/// Must be assigned before LogGameOver runs, since that method reads its lap, teleport, ghost
	/// and speed-change counts.
	/// </summary>
	public static Game game;
	static GUIController gui;
	void Start()
	{
		// Caches the GUIController singleton in the static field; every instance's Start writes
		// the same slot.
		gui = GUIController.instance;
	}

	public static void LogSessionStart()
	{
		string eventName = "sessionStart";
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// Dictionary.Add throws on a repeated key, so each key name may appear only once per
		// event.
		dict.Add("arena", Persistence.CurrentTrackID);
		dict.Add("car", Persistence.CurrentCarID);
		dict.Add("sessions", Persistence.SessionCount);
		dict.Add("controls", Persistence.ControlType.ToString());
		dict.Add("flipped", Persistence.IsCameraFlipped);
		dict.Add("sound", Persistence.IsSoundOn);
		dict.Add("music", Persistence.IsMusicOn);

		Analytics.CustomEvent(eventName, dict);
		print("Log Session Start");
	}

	public static void LogGameOver()
	{
		string eventName = "gameOver";
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("playCount", Persistence.GameCount);
		dict.Add("car", Persistence.CurrentCarID);
		dict.Add("track", Persistence.CurrentTrackID);
		dict.Add("lapCount", game.laps);
		dict.Add("travelCount", game.arenaTeleportCount);
		dict.Add("copsRemaining", game.ghosts.Count);
		dict.Add("stash", Persistence.StashedCash);
		dict.Add("controls", Persistence.ControlType.ToString());
		dict.Add("speedChanges", game.speedChangeCount);
		dict.Add("flipped", Persistence.IsCameraFlipped);

		Analytics.CustomEvent(eventName, dict);
		print("Log Game Over");
	}

	public static void LogUnlockCar(string thing, int price)
	{
		string eventName = "unlockCar";
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("name", thing);
		dict.Add("price", price);
		dict.Add("remainingStash", Persistence.StashedCash);

		Analytics.CustomEvent(eventName, dict);
		print("Log Unlock Car");
	}

	public static void LogUnlockTrack(string thing)
	{
		string eventName = "unlockTrack";
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("name", thing);
		dict.Add("sessionCount", Persistence.SessionCount);
		dict.Add("playCount", Persistence.GameCount);
		dict.Add("remainingStash", Persistence.StashedCash);

		Analytics.CustomEvent(eventName, dict);
		print("Log Unlock Track");
	}
}
