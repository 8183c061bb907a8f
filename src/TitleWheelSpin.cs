/*
 * Spins its transform at speed and speedY degrees per second about local up and forward;
 * RotateAxis adds a one-off turn about up.
 */
using UnityEngine;

public class TitleWheelSpin : MonoBehaviour
{
    public float speed;
    public float speedY;
	// Update is called once per frame
	void Update ()
    {
        transform.Rotate(speed * Time.deltaTime * Vector3.up);
        transform.Rotate(speedY * Time.deltaTime * Vector3.forward);
	}

    public void RotateAxis(float angle)
    {
        transform.Rotate(angle * Vector3.up);
    }
}
