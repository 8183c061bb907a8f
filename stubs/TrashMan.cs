// Stand-in for the TrashMan object pool, written from its callers: spawn reuses a despawned instance of
// the prefab, else clones it, then places and activates it; despawn deactivates an instance and keeps
// it for reuse; despawnAfterDelay does that once the delay has passed in game time.
using System.Collections.Generic;
using UnityEngine;

public static class TrashMan
{
	static readonly Dictionary<GameObject, GameObject> prefabs = new Dictionary<GameObject, GameObject>();
	static readonly Dictionary<GameObject, List<GameObject>> despawned = new Dictionary<GameObject, List<GameObject>>();
	static readonly List<(GameObject instance, float due)> delayed = new List<(GameObject, float)>();

	public static GameObject spawn(GameObject prefab) => spawn(prefab, prefab.transform.position, prefab.transform.rotation);

	public static GameObject spawn(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		GameObject instance;
		if (despawned.TryGetValue(prefab, out List<GameObject> free) && free.Count > 0)
		{
			instance = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
		}
		else
		{
			instance = Object.Instantiate(prefab);
			prefabs[instance] = prefab;
		}
		instance.transform.position = position;
		instance.transform.rotation = rotation;
		instance.SetActive(true);
		return instance;
	}

	public static void despawn(GameObject instance)
	{
		instance.SetActive(false);
		if (prefabs.TryGetValue(instance, out GameObject prefab))
		{
			if (!despawned.ContainsKey(prefab))
			{
				despawned[prefab] = new List<GameObject>();
			}
			if (!despawned[prefab].Contains(instance))
			{
				despawned[prefab].Add(instance);
			}
		}
	}

	public static void despawnAfterDelay(GameObject instance, float delay) => delayed.Add((instance, Time.time + delay));

	internal static void Tick()
	{
		foreach (var d in delayed.FindAll(d => d.due <= Time.time))
		{
			delayed.Remove(d);
			despawn(d.instance);
		}
	}

	internal static void Reset()
	{
		prefabs.Clear();
		despawned.Clear();
		delayed.Clear();
	}
}
