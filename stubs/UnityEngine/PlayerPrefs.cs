// Stand-in for the Unity engine's PlayerPrefs: the keys live in a plain text file, one "key<TAB>value"
// a line, written on each Set, so that a second start of the program reads what the first saved. The
// file is named by the environment variable PLAYERPREFS_FILE, else playerprefs.txt in the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
				return string.IsNullOrEmpty(path) ? "playerprefs.txt" : path;
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, string>();
					if (File.Exists(loadedFrom))
					{
						foreach (string line in File.ReadAllLines(loadedFrom))
						{
							string[] parts = line.Split('\t');
							if (parts.Length == 2)
							{
								values[Unescape(parts[0])] = Unescape(parts[1]);
							}
						}
					}
				}
				return values;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

		static string Unescape(string s) => Regex.Unescape(s);

		static void Set(string key, string value)
		{
			Values[key] = value;
			List<string> lines = new List<string>();
			foreach (var pair in values)
			{
				lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
			}
			File.WriteAllLines(loadedFrom, lines);
		}

		/// <summary>Reads the file again on the next access.</summary>
		internal static void Reload() => values = null;

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static int GetInt(string key, int defaultValue = 0) =>
			Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

		public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

		public static void SetString(string key, string value) => Set(key, value);
	}
}
