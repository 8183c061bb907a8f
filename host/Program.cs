// The start: begins the scene that Scene.cs builds, runs its first frame, then plays it on commands
// read from standard input, one a line, until the input ends. The game's own print() lines go to
// standard output as they come.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		Scene.Begin();
		Engine.Frame();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Run(line);
		}
	}

	/// <summary>Runs one command: frames, key, press, move, release, click, show.</summary>
	public static void Run(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return;
		}
		// An object's name may hold spaces ("Ghost #1"): it is the rest of the line.
		string name = string.Join(" ", words, 1, words.Length - 1);
		try
		{
			switch (words[0])
			{
				case "frames" when words.Length == 2:
					Frames(int.Parse(words[1], CultureInfo.InvariantCulture));
					return;
				case "key" when words.Length == 2:
					KeyCode key = Enum.Parse<KeyCode>(words[1]);
					Input.SetKey(key, true);
					Engine.Frame();
					Input.SetKey(key, false);
					return;
				case "press" when words.Length == 3:
				case "move" when words.Length == 3:
					Input.SetMousePosition(new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
					if (words[0] == "press")
					{
						Input.SetMouseButton(0, true);
					}
					Engine.Frame();
					return;
				case "release" when words.Length == 1:
					Input.SetMouseButton(0, false);
					Engine.Frame();
					return;
				case "click" when words.Length > 1:
					GameObject target = Engine.Find(name);
					if (target == null)
					{
						Console.WriteLine("no active object named " + name);
						return;
					}
					Engine.Click(target);
					return;
				case "show" when words.Length == 1:
					Show();
					return;
				case "show":
					Show(name);
					return;
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
		{
		}
		Console.WriteLine("unknown command: " + line.Trim());
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.Frame();
		}
	}

	static string Plain(object value) =>
		value is float f ? f.ToString("0.###", CultureInfo.InvariantCulture)
		: value is Color c ? "(" + string.Join(", ", new[] { c.r, c.g, c.b }.Select(v => Plain(v))) + ")"
		: value is Mesh mesh ? mesh.vertices.Length + " vertices"
		: Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\n", "\\n");

	/// <summary>The game state, the texts on show and the sounds that can be heard.</summary>
	static void Show()
	{
		Console.WriteLine("state: " + GameState.GetCurrentState());
		foreach (GameObject go in Engine.Objects.Where(o => o.activeInHierarchy))
		{
			foreach (Component c in go.GetComponents<Component>())
			{
				if (c is Text || c is TextMesh)
				{
					Console.WriteLine("text " + go.name + ": " + Plain(c is Text t ? t.text : ((TextMesh)c).text));
				}
			}
		}
		var heard = Engine.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<AudioSource>())
			.Where(a => a.isPlaying && !a.mute && a.enabled).Select(a => a.name);
		Console.WriteLine("playing: " + string.Join(" ", heard));
	}

	/// <summary>The object's active flag, world position and scale, and its components' plain public members.</summary>
	static void Show(string name)
	{
		GameObject go = Engine.Find(name) ?? Engine.Objects.FirstOrDefault(o => o.name == name);
		if (go == null)
		{
			Console.WriteLine("no object named " + name);
			return;
		}
		Console.WriteLine(go.name + ": active " + go.activeSelf + ", in hierarchy " + go.activeInHierarchy + ", position " + go.transform.position + ", scale " + go.transform.localScale);
		foreach (Component c in go.GetComponents<Component>())
		{
			Console.WriteLine("  " + c.GetType().Name);
			foreach (MemberInfo m in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
			{
				object value = m is FieldInfo f ? f.GetValue(c)
					: m is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0 ? p.GetValue(c) : null;
				if (value != null && m.Name != "name" && m.Name != "tag" && (value.GetType().IsPrimitive || value is string || value is Enum || value is Color || value is Mesh))
				{
					Console.WriteLine("    " + m.Name + " = " + Plain(value));
				}
			}
		}
	}
}
