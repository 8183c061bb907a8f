/*
 * Each time the object is enabled, it is handed to TrashMan.despawnAfterDelay with the delay in
 * seconds from time.
 */
using UnityEngine;

public class Autodestruct : MonoBehaviour
{
	public float time = 0.5f;

	void OnEnable()
	{
		TrashMan.despawnAfterDelay(gameObject, time);
	}
}
