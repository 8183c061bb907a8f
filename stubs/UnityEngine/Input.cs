// Stand-in for the Unity engine's Input, Time, Screen, RenderSettings and the inspector attributes.
// Input is set for each frame by the start and the tests; Time is advanced by Engine.Frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly bool[] buttons = new bool[3], held = new bool[3], heldBefore = new bool[3];
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysHeldBefore = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }
		/// <summary>No touch screen here: there are no touches.</summary>
		public static Touch[] touches => new Touch[0];
		public static int touchCount => 0;

		/// <summary>The mouse pointer, in screen pixels.</summary>
		public static void SetMousePosition(Vector3 position) => mousePosition = position;

		/// <summary>Holds or releases a mouse button from the next frame on.</summary>
		public static void SetMouseButton(int button, bool down) => buttons[button] = down;

		/// <summary>Holds or releases a key from the next frame on.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				keys.Add(key);
			}
			else
			{
				keys.Remove(key);
			}
		}

		public static bool GetMouseButton(int button) => held[button];
		public static bool GetMouseButtonDown(int button) => held[button] && !heldBefore[button];
		public static bool GetMouseButtonUp(int button) => !held[button] && heldBefore[button];
		public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysHeld.Contains(key) && !keysHeldBefore.Contains(key);
		public static bool anyKey => keysHeld.Count > 0 || Array.IndexOf(held, true) >= 0;
		public static bool anyKeyDown => !keysHeld.IsSubsetOf(keysHeldBefore) || GetMouseButtonDown(0) || GetMouseButtonDown(1) || GetMouseButtonDown(2);

		internal static void BeginFrame()
		{
			Array.Copy(held, heldBefore, 3);
			Array.Copy(buttons, held, 3);
			keysHeldBefore = keysHeld;
			keysHeld = new HashSet<KeyCode>(keys);
		}

		internal static void Reset()
		{
			Array.Clear(buttons);
			Array.Clear(held);
			Array.Clear(heldBefore);
			keys.Clear();
			keysHeld.Clear();
			keysHeldBefore.Clear();
			mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
		}
	}

	public static class Time
	{
		const float frameLength = 1 / 60f;
		static float frameTime, frameDelta;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float fixedTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1;

		internal static void BeginFrame()
		{
			frameCount++;
			// unscaledDeltaTime is fixed at 1/60 of a second however long the frame really took,
			// unlike Unity, which measures the real time between frames; deltaTime follows it,
			// scaled by timeScale.
			unscaledDeltaTime = frameLength;
			deltaTime = frameDelta = frameLength * timeScale;
			time += deltaTime;
		}

		// Inside FixedUpdate the time is the fixed step's.
		internal static void BeginFixedStep()
		{
			fixedTime += fixedDeltaTime;
			frameTime = time;
			time = fixedTime;
			deltaTime = fixedDeltaTime;
		}

		internal static void EndFixedStep()
		{
			time = frameTime;
			deltaTime = frameDelta;
		}

		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = time = fixedTime = frameTime = frameDelta = 0;
			frameCount = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Width and height are fixed at 1920 by 1080 and orientation at LandscapeLeft, unlike
		/// Unity, which reports the real screen or window and the device's orientation.
		/// </summary>
		public static int width => 1920;
		public static int height => 1080;
		public static ScreenOrientation orientation => ScreenOrientation.LandscapeLeft;
	}

	public static class RenderSettings
	{
		public static bool fog;
	}

	/// <summary>
	/// The constructor arguments are dropped, unlike Unity, where RangeAttribute keeps min and max
	/// as public fields.
	/// </summary>
	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 10) { } }
	public class HideInInspector : Attribute { }
	public class SelectionBaseAttribute : Attribute { }
	public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
