/*
 * Keeps the camera's local height proportional to the screen's height-to-width ratio, recomputing
 * it every frame from the local y recorded in Start.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class AspectRatioZoom : MonoBehaviour
{
	private Camera camera;
	private float initialDistance;

	public float multiplier = 1;
	public float secondMultiplier = 1;

	private void Start()
	{
		camera = GetComponent<Camera>();
		initialDistance = transform.localPosition.y;
	}

	private void Update()
	{
		Vector3 p = transform.localPosition;
		// Left-to-right evaluation keeps this in float math; example: a 1080-wide, 1920-high
		// screen with both multipliers 1 gives 1.778 / 0.75 ≈ 2.37 times the initial height, and a
		// 1024 by 768 screen gives exactly the initial height.
		p.y = initialDistance * Screen.height / Screen.width / 0.75f * multiplier * secondMultiplier;
		transform.localPosition = p;
	}
}
