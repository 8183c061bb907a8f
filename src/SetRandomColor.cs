/*
 * Each frame sets the image to a random listed color, always a different one from the current
 * color when the list has several.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetRandomColor : MonoBehaviour
{
    public Image image;

    public Color[] colors;

    int currentIndex;
	
	// Update is called once per frame
	void Update ()
    {
        currentIndex = (currentIndex + Random.Range(1, colors.Length)) % colors.Length;

        image.color = colors[currentIndex];
	}
}
