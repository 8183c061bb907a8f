/*
 * Runs a sliding picker of CarouselCharacter items for either cars or tracks. Awake and OnEnable
 * link the items and select the one whose ID Persistence has saved. Update eases the slider toward
 * the current item and turns horizontal mouse drags inside a vertical screen band into one-step
 * moves. The previous and next buttons use the same stepping path. Every selection change ends in
 * UpdateGUI, which refreshes the lock indicator, price label and buy button.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterCarousel : MonoBehaviour
{
	public static CharacterCarousel cars;
	public static CharacterCarousel tracks;

	[Range(0, 1)]
	public float swipeMaskMinY;

	[Range(0, 1)]
	public float swipeMaskMaxY = 1;


	public CarouselCharacter[] characters;
	public CarouselCharacter currentCharacter;
	public int currentCharacterIndex;
	public Transform slider;
	public float sliderPosition;

	public float selectedVerticalPosition;
	public float unselectedVerticalPosition;
	public float selectedScale = 1;
	public float unselectedScale;
	public float spinSpeed;

	/// <summary>
	/// Both thresholds are fractions of screen width: the first applies to a fresh press, the later
	/// one to each further step within the same drag.
	/// </summary>
	public float firstDragThreshold;
	public float laterDragThreshold;
	Vector3 previousPosition;
	Vector3 dragAmount;
	float dragThreshold;

	public bool swiping;

	public bool justSwiped;

	public float timeVisible;
	public bool interactable;

	public bool isTrackSelector;

	public Button previousButton;
	public Button nextButton;
	public GameObject lockedIndicator;
	public bool currentCharacterUnlocked;
	public Text currentCharacterPrice;
	public Button buyButton;

	void Awake()
	{
		for (int n = 0; n < characters.Length; n++)
		{
			characters[n].carousel = this;
			characters[n].indexInCarousel = n;
		}

		currentCharacterIndex = FindCharacterIndexByID(isTrackSelector ? Persistence.CurrentTrackID : Persistence.CurrentCarID);
		currentCharacter = characters[currentCharacterIndex];
	}

	void Update()
	{
		timeVisible += Time.deltaTime;
		// Input is ignored for the first quarter-second after the carousel is enabled.
		interactable = timeVisible > 0.25f;

		if (currentCharacter && slider)
		{
			// Eases sliderPosition toward the negative of the current item's local x;
			// CarouselCharacter scales items from this value.
			sliderPosition = Mathf.Lerp(sliderPosition, -currentCharacter.transform.localPosition.x, Time.deltaTime * 6);

			Vector3 p = slider.localPosition;
			p.x = sliderPosition;
			slider.localPosition = p;
		}

		// Outside this band neither new presses nor drag updates are read.
		bool swiping_mask = Input.mousePosition.y >= swipeMaskMinY * Screen.height && Input.mousePosition.y <= swipeMaskMaxY * Screen.height;

		if (interactable && swiping_mask)
		{
			Vector3 mousePosition = Input.mousePosition;
			if (Input.GetMouseButtonDown(0))
			{
				swiping = true;
				previousPosition = mousePosition;
				dragAmount = Vector3.zero;
				dragThreshold = firstDragThreshold;
				justSwiped = false;
			}

			if (Input.GetMouseButton(0) && swiping)
			{
				dragAmount += mousePosition - previousPosition;
				// Example: firstDragThreshold 0.1 on a 1000-pixel-wide screen needs 100 pixels; a
				// 120-pixel drag left gives dragAmount.x = -120, so the step is +1, the next item.
				if (Mathf.Abs(dragAmount.x) > dragThreshold * Screen.width)
				{
					IncrementCharacter((int)Mathf.Sign(-dragAmount.x));
					// Clearing only x and switching to laterDragThreshold lets one long drag step
					// through several items in turn.
					dragAmount.x = 0;
					dragThreshold = laterDragThreshold;
					justSwiped = true;
				}
				previousPosition = mousePosition;
			}
		}

		// Release is read outside the band too, so a swipe ends whenever the button comes up.
		if (Input.GetMouseButtonUp(0))
		{
			swiping = false;
		}

		if (previousButton)
		{
			// The buttons are hidden at the ends because IncrementCharacter clamps rather than
			// wraps.
			previousButton.gameObject.SetActive(currentCharacterIndex > 0);
		}
		if (nextButton)
		{
			nextButton.gameObject.SetActive(currentCharacterIndex < characters.Length - 1);
		}
	}

	void OnEnable()
	{
		timeVisible = 0;
		interactable = false;
		// Starting with justSwiped true makes CarouselCharacter ignore clicks until the next press
		// clears it.
		justSwiped = true;
		foreach (CarouselCharacter character in characters)
		{
			Vector3 p = character.transform.localPosition;
			// Dropping every item to height 0 lets them ease back up to their levels in
			// CarouselCharacter.Update.
			p.y = 0;
			character.transform.localPosition = p;
		}

		if (isTrackSelector)
		{
			currentCharacterIndex = FindCharacterIndexByID(Persistence.CurrentTrackID);
		}
		else
		{
			currentCharacterIndex = FindCharacterIndexByID(Persistence.CurrentCarID);
		}
		currentCharacter = characters[currentCharacterIndex];

		UpdateGUI();

		// To avoid the slider moving when we switch games (currentCar - lastCar) we need to init sliderPosition to some default first
		sliderPosition = -1;

		Vector3 p2 = slider.localPosition;
		p2.x = sliderPosition;
		slider.localPosition = p2;
	}

	void OnDisable()
	{
		interactable = false;
	}

	void IncrementCharacter(int amount)
	{
		currentCharacterIndex = 0;
		if (currentCharacter)
		{
			// IndexOf returns -1 when currentCharacter is not in the array; the clamp below still
			// yields a valid index, e.g. -1 + 1 = 0.
			currentCharacterIndex = System.Array.IndexOf(characters, currentCharacter);
		}
		currentCharacterIndex = Mathf.Clamp(currentCharacterIndex + amount, 0, characters.Length - 1);

		currentCharacter = characters[currentCharacterIndex];

		UpdateGUI();
	}

	public void ClickPrevious()
	{
		IncrementCharacter(-1);
	}

	public void ClickNext()
	{
		IncrementCharacter(+1);
	}

	public void UpdateGUI()
	{
		// Unlock state is looked up by item ID; the buy button depends only on price compared with
		// Game.GetAvailableCash.
		currentCharacterUnlocked = Persistence.IsThingUnlocked(currentCharacter.characterID);

		if (lockedIndicator)
		{
			lockedIndicator.SetActive(!currentCharacterUnlocked);
		}

		if (currentCharacterPrice)
		{
			currentCharacterPrice.text = currentCharacter.price + " $";
		}

		if (buyButton)
		{
			buyButton.interactable = currentCharacter.price <= Game.GetAvailableCash();
		}
	}

	int FindCharacterIndexByID(string ID)
	{
		for (int n = 0; n < characters.Length; n++)
		{
			if (characters[n].characterID == ID)
			{
				return n;
			}
		}
		// No match, including the empty ID returned before anything is saved, falls back to the
		// first item.
		return 0;
	}
}
