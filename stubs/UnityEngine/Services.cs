// Stand-ins for Unity's EventSystems and Analytics modules. The analytics service is not rebuilt: an
// event is printed on one line, its name and its fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; private set; }

		void OnEnable() => current = this;

		/// <summary>True while a click on a UI object is pressed.</summary>
		public bool IsPointerOverGameObject() => Engine.pointerOverUI;

		public bool IsPointerOverGameObject(int pointerId) => Engine.pointerOverUI;
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Console.WriteLine("[analytics] " + customEventName + " " + string.Join(" ", eventData.Select(p => p.Key + "=" + p.Value)));
			return AnalyticsResult.Ok;
		}
	}
}
