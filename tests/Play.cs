using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays a fresh scene from host/Scene.cs, with a fresh PLAYERPREFS_FILE, through the
/// start's own commands; what the game prints is kept in Output.
/// </summary>
public abstract class Play : IDisposable
{
	readonly TextWriter console = Console.Out;
	readonly StringWriter output = new StringWriter();

	protected Play()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs"));
		Console.SetOut(output);
		Start();
	}

	protected string Output => output.ToString();

	protected static Game Game => Game.instance;

	/// <summary>Starts the program again, as a player would, on the same saved preferences.</summary>
	protected static void Start()
	{
		Scene.Begin();
		Engine.Frame();
	}

	protected static void Run(params string[] commands) => Array.ForEach(commands, Program.Run);

	protected static T Find<T>(string name) where T : class => Engine.Find(name).GetComponent<T>();

	protected static bool Shown(string name) => Engine.Find(name) != null;

	/// <summary>Runs frames until the condition holds, at most the limit; says whether it came.</summary>
	protected static bool Frames(Func<bool> until, int limit = 3000)
	{
		for (int i = 0; i < limit && !until(); i++)
		{
			Engine.Frame();
		}
		return until();
	}

	/// <summary>
	/// Drives as a player would until the condition holds: out of the lanes where a cop or the saw is
	/// just ahead, and into a pickup when the way to it is free.
	/// </summary>
	protected static bool Drive(Func<bool> until, int limit = 6000, bool takePickups = true)
	{
		for (int i = 0; i < limit && !until(); i++)
		{
			Car car = Game.car;
			float target = Choose(takePickups);
			if (target != car.lanePhaseTarget && Mathf.Abs(car.lanePhase - car.lanePhaseTarget) < 0.05f && GameState.GetCurrentState() == GameStates.Play)
			{
				Run(target < car.lanePhaseTarget ? "click LeftTrackButton" : "click RightTrackButton");
			}
			else
			{
				Engine.Frame();
			}
		}
		return until();
	}

	/// <summary>Steers into the first pickup, which waits in the middle lane, and takes it.</summary>
	protected static void TakeFirstPickup()
	{
		Run("click LeftTrackButton");
		Assert.True(Frames(() => Game.tookFirstPickup));
	}

	/// <summary>A body's lap phase and lane phase, from where Game.MoveBody put it.</summary>
	protected static float Phase(Transform t) => Mathf.Repeat(MathF.Atan2(t.position.z, t.position.x) / (2 * Mathf.PI) - 0.5f, 1);

	protected static float Lane(Transform t) => (Mathf.Sqrt(t.position.x * t.position.x + t.position.z * t.position.z) - 7) / 2;

	/// <summary>
	/// A cop, where it is or where its replay takes it next, the saw, or a pickup to keep off, is just
	/// ahead: from 0.02 behind the car to 0.14 of a lap ahead.
	/// </summary>
	static bool Blocked(float lane, bool takePickups)
	{
		float carPhase = Phase(Game.car.transform);
		bool Near(float phase, float at) =>
			Mathf.Abs(at - lane) < 0.2f && Mathf.Abs(Mathf.Repeat(phase - carPhase + 0.5f, 1) - 0.56f) < 0.08f;
		foreach (Transform t in new[] { Engine.Find("Saw")?.transform, takePickups ? null : Pickup(Game.pickupManager) })
		{
			if (t != null && Near(Phase(t), Lane(t)))
			{
				return true;
			}
		}
		foreach (Ghost ghost in Game.ghosts.FindAll(g => !g.crashed))
		{
			int from = ghost.running ? ghost.frameIndex : 0;
			if (Near(Phase(ghost.transform), Lane(ghost.transform)))
			{
				return true;
			}
			for (int f = from; f < Mathf.Min(from + 40, Game.recording.Count); f++)
			{
				if (Near(Game.recording[f].phase, Game.recording[f].lane))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>The pickup waiting on the track, if any.</summary>
	static Transform Pickup(Pickups pickups) =>
		pickups.IsPickupAvailable() && pickups.currentPickupIndex >= 0 ? pickups.pickups[pickups.currentPickupIndex].transform : null;

	static bool Free(float from, float to, bool takePickups)
	{
		float step = to > from ? 0.25f : -0.25f;
		for (int i = 1; i < Mathf.RoundToInt(Mathf.Abs(to - from) * 4); i++)
		{
			if (Blocked(from + step * i, takePickups))
			{
				return false;
			}
		}
		return !Blocked(to, takePickups);
	}

	static float Choose(bool takePickups)
	{
		float current = Game.car.lanePhaseTarget;
		Pickups pickups = Game.pickupManager;
		if (takePickups && Pickup(pickups) != null)
		{
			float lane = Mathf.RoundToInt(Lane(Pickup(pickups)) * 4) / 4f;
			if (Mathf.Repeat(0.75f - Phase(Game.car.transform), 1) < 0.3f && Free(current, lane, true))
			{
				return lane;
			}
		}
		for (float d = 0; d <= 1; d += 0.25f)
		{
			foreach (float lane in new[] { current + d, current - d })
			{
				if (lane >= 0 && lane <= 1 && Free(current, lane, takePickups))
				{
					return lane;
				}
			}
		}
		return current;
	}

	public void Dispose()
	{
		Console.SetOut(console);
		File.Delete(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"));
		Assert.Empty(Engine.errors);
	}
}
