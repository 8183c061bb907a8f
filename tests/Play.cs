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

	public void Dispose()
	{
		Console.SetOut(console);
		File.Delete(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"));
		Assert.Empty(Engine.errors);
	}
}
