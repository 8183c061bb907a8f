/*
 * A clickable button that steps through tracks. On click it jumps 0.5 units back along its local
 * -z, eases back to its rest position, and calls PreviousTrack or NextTrack on the manager
 * depending on prev.
 */
using UnityEngine;

public class TrackSelectionButton : MonoBehaviour
{
    public bool prev;

    public TrackSelectionManager manager;

    Vector3 initialPosition;
    Vector3 pressedPosition;

    // Use this for initialization
    void Awake()
    {
        initialPosition = transform.localPosition;
        pressedPosition = initialPosition - 0.5f * Vector3.forward;
    }

    // Update is called once per frame
    void Update()
    {
        transform.localPosition = Vector3.Lerp(transform.localPosition, initialPosition, Time.deltaTime * 4);
    }

    void OnMouseDown()
    {
        if (prev)
        {
            transform.localPosition = pressedPosition;
            manager.PreviousTrack();
        }
        else
        {
            transform.localPosition = pressedPosition;
            manager.NextTrack();
        }
    }
}
