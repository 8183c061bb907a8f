using UnityEngine;

/// <summary>
/// Adds a random per-frame drift to local rotation; angles accumulate rather than return to rest.
/// </summary>
public class Wobbler : MonoBehaviour
{
    public float amplitude = 15;

    // Update is called once per frame
    void Update()
    {
        Vector3 euler = transform.localEulerAngles;

        euler += Random.insideUnitSphere * Time.deltaTime * amplitude;

        transform.localEulerAngles = euler;
    }
}
