/*
 * Holds the shared sizes and the pulse for the car grid. On Start it sets every tile's index,
 * selection and unlocked flag from Persistence, and each frame it updates zoomAnimationFactor and
 * shows or hides the buy label that the tiles position.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuGridManager : MonoBehaviour
{
    public GUIController gui;

    public Transform buyLabel;
    public TextMesh buyLabelPriceText;
    public bool shouldShowBuyLabel;

    public float unselectedScale = 0.9f;
    public float selectedScale= 1.3f;

    public float selectedScaleAnimationAmplitude = 0.1f;
    public float selectedScaleAnimationSpeed = 1;

    public float zoomAnimationFactor;

    public GameObject buyLabelPossible;
    public GameObject buyLabelImpossible;

	// Use this for initialization
	void Start ()
    {
        gui = GUIController.instance;
        // Every tile is cleared first, so only the persisted index ends up selected.
        UnselectAllCars();
        int index = Persistence.CurrentCarIndex;
        gui.currentCarIndex = index;
        for (int i = 0; i < gui.cars.Length; ++i)
        {
            gui.cars[i].index = i;
            if (i == index)
            {
                gui.cars[i].selected = true;
            }
            if (Persistence.IsThingUnlocked(gui.cars[i].actualCar.characterID))
            {
                gui.cars[i].unlocked = true;
            }
        }
	}

	// Update is called once per frame
	void Update ()
    {

        // With the defaults this swings between 0.9 and 1.1, one cycle every 2π seconds.
        zoomAnimationFactor = 1 + selectedScaleAnimationAmplitude * Mathf.Sin(Time.time * selectedScaleAnimationSpeed);

        buyLabel.gameObject.SetActive(shouldShowBuyLabel);
        if (shouldShowBuyLabel)
        {
            // Each axis grows by at most 8 units per second toward the pulsing size.
            buyLabel.localScale = Vector3.MoveTowards(buyLabel.localScale, Vector3.one * zoomAnimationFactor, 8 * Time.deltaTime);
        }
        else
        {
            buyLabel.localScale = Vector3.zero;
        }
    }


    public void UnselectAllCars()
    {
        for (int i = 0; i < GUIController.instance.cars.Length; ++i)
        {
            GUIController.instance.cars[i].selected = false;
        }
    }
}
