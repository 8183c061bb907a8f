/*
 * Stores player settings, cash, selections, counters and unlocks in PlayerPrefs, exposed as static
 * properties that read and write the keys directly. Missing keys fall back to defaults: sound and
 * music on, 50 cash, and zero or an empty string elsewhere. The index properties translate between
 * saved IDs and positions in GUIController's car list or Game's track list. Awake grants each
 * alwaysUnlocked entry at no cost and without analytics.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Text;

public class Persistence : MonoBehaviour
{
	public string[] alwaysUnlocked;

	void Awake()
	{
		foreach (string thing in alwaysUnlocked)
		{
			UnlockThing(thing, 0, false, false);
		}
	}

	public static ControlTypes ControlType
	{
		get
		{
			// With no saved key this returns the enum member whose value is 0.
			return (ControlTypes)PlayerPrefs.GetInt("control type");
		}
		set
		{
			PlayerPrefs.SetInt("control type", (int)value);
		}
	}

	public static bool IsCameraFlipped
	{
		get
		{
			return PlayerPrefs.GetInt("flipped camera") != 0;
		}
		set
		{
			PlayerPrefs.SetInt("flipped camera", value ? 1 : 0);
		}
	}

	public static bool IsSoundOn
	{
		get
		{
			return PlayerPrefs.GetInt("sound", 1) != 0;
		}
		set
		{
			PlayerPrefs.SetInt("sound", value ? 1 : 0);
		}
	}

	public static bool IsMusicOn
	{
		get
		{
			return PlayerPrefs.GetInt("music", 1) != 0;
		}
		set
		{
			PlayerPrefs.SetInt("music", value ? 1 : 0);
		}
	}

	public static int StashedCash
	{
		get
		{
			return PlayerPrefs.GetInt("nothing to see here move along", 50);
		}
		set
		{
			PlayerPrefs.SetInt("nothing to see here move along", value);
			// Writing cash also sets Game.instance.lerpedCashTarget, so Game.instance must exist
			// before any write.
			Game.instance.lerpedCashTarget = value;
		}
	}

	public static int HighScore
	{
		get
		{
			return PlayerPrefs.GetInt("high score", 0);
		}
		set
		{
			PlayerPrefs.SetInt("high score", value);
		}
	}

	public static int CurrentCarIndex
	{
		get
		{
			// An unknown or empty saved ID maps to index 0; the setter throws for an index outside
			// the cars array.
			string selectedCar = PlayerPrefs.GetString("car name", string.Empty);
			for (int n = 0; n < GUIController.instance.cars.Length; n++)
			{
				if (selectedCar == GUIController.instance.cars[n].actualCar.characterID)
				{
					return n;
				}
			}
			return 0;
		}
		set
		{
			PlayerPrefs.SetString("car name", GUIController.instance.cars[value].actualCar.characterID);
		}
	}

	public static string CurrentCarID
	{
		get
		{
			return PlayerPrefs.GetString("car name", string.Empty);
		}
	}

	public static int CurrentTrackIndex
	{
		get
		{
			string selectedTrack = PlayerPrefs.GetString("track name", string.Empty);
			for (int n = 0; n < Game.instance.tracks.Length; n++)
			{
				if (selectedTrack == Game.instance.tracks[n].trackID)
				{
					return n;
				}
			}
			return 0;
		}
		set
		{
			PlayerPrefs.SetString("track name", Game.instance.tracks[value].trackID);
		}
	}

	public static string CurrentTrackID
	{
		get
		{
			return PlayerPrefs.GetString("track name", string.Empty);
		}
	}

	public static int SessionCount
	{
		get
		{
			return PlayerPrefs.GetInt("session count", 0);
		}
		set
		{
			PlayerPrefs.SetInt("session count", value);
		}
	}

	public static int GameCount
	{
		get
		{
			return PlayerPrefs.GetInt("game count", 0);
		}
		set
		{
			PlayerPrefs.SetInt("game count", value);
		}
	}

	public static bool IsThingUnlocked(string thing)
	{
		// Only the key's presence counts; its stored value is never read.
		return PlayerPrefs.HasKey("unlocked " + thing);
	}

	public static bool UnlockThing(string thing, int price, bool isTrack, bool log = true)
	{
		// Example: with 50 cash, price 30 unlocks and leaves 20, while price 60 or an already
		// unlocked ID returns false and changes nothing.
		if (StashedCash >= price && !IsThingUnlocked(thing))
		{
			PlayerPrefs.SetInt("unlocked " + thing, 1);
			// Deducting before logging makes the analytics report the balance after the purchase.
			StashedCash -= price;

			if (log)
			{
				if (isTrack)
				{
					AnalyticsHelper.LogUnlockTrack(thing);
				}
				else
				{
					AnalyticsHelper.LogUnlockCar(thing, price);
				}
			}

			return true;
		}
		return false;
	}
}
