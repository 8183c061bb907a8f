/*
 * Represents one selectable item on a CharacterCarousel, with an ID and a price. Clicking it makes
 * it the carousel's current item. Each frame it eases toward the selected or unselected height and
 * scales by its distance from the carousel's slider position. It also spins or wobbles optional
 * child transforms.
 */
using UnityEngine;

public class CarouselCharacter : MonoBehaviour
{
	public string characterID;
	public int price;

	public CharacterCarousel carousel;
	public Transform spinner;
	public Transform waver;

	public CarVariation actualCar;
	public Track actualTrack;
	public int indexInCarousel;

	void OnMouseUpAsButton()
	{
		// A click is ignored right after a swipe, before the carousel becomes interactable, and on
		// the item already selected.
		if (!carousel.justSwiped && carousel.interactable && carousel.currentCharacter != this)
		{
			carousel.currentCharacter = this;

			for (int n = 0; n < carousel.characters.Length; n++)
			{
				if (this == carousel.characters[n])
				{
					carousel.currentCharacterIndex = n;
				}
			}

			carousel.UpdateGUI();
		}
	}

	void Update()
	{
		Vector3 p = transform.localPosition;
		p.y = Mathf.Lerp(p.y, this == carousel.currentCharacter ? carousel.selectedVerticalPosition : carousel.unselectedVerticalPosition, Time.deltaTime * 6);
		transform.localPosition = p;

		// Mathf.Lerp clamps its factor, so items a slot or more from sliderPosition use
		// unselectedScale; example: sliderPosition 1.5 and index 2 give 0.5, halfway between the
		// scales.
		transform.localScale = Mathf.Lerp(carousel.selectedScale, carousel.unselectedScale, Mathf.Abs(carousel.sliderPosition - indexInCarousel)) * Vector3.one;

		if (spinner)
		{
			spinner.Rotate(0, 0, carousel.spinSpeed * Time.deltaTime);
		}
		if (waver)
		{
			// Turns toward a new random rotation every frame, capped at spinSpeed degrees per
			// second, giving an irregular wobble.
			waver.localRotation = Quaternion.RotateTowards(waver.localRotation, Random.rotationUniform, carousel.spinSpeed * Time.deltaTime);
		}
	}
}
