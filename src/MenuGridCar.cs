/*
 * Drives one car tile of the selection grid. It swaps the tile's renderers between their own
 * materials and a shared locked material, eases its scale toward a size set by MenuGridManager,
 * and turns clicks into selection, purchase or an action-button press. State lives in the public
 * selected and unlocked flags, which the manager also writes on Start and when it clears
 * selection.
 */
using UnityEngine;

public class MenuGridCar : MonoBehaviour
{
    public CarVariation actualCar;

    public MenuGridManager menuGridManager;
    public Material lockedMaterial;
    /// <summary>
    /// Starts true while unlocked starts false, so the first Update sees a change and applies the
    /// locked materials.
    /// </summary>
    bool wasUnlocked = true;
    public bool unlocked;
    public bool selected;
    bool wasSelected;
    [HideInInspector]
    public int index;

    public int price = 1000;

    MeshRenderer[] renderers;
    Material[][] initialMaterials;
    Material[][] lockedMaterials;
    Vector3 initialScale;

    /// <summary>
    /// For each renderer, builds a material array of the same length filled with lockedMaterial, so
    /// swapping it in covers every submesh. The scale is then zeroed so the tile grows in from
    /// nothing.
    /// </summary>
    void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>();
        initialMaterials = new Material[renderers.Length][];
        lockedMaterials = new Material[renderers.Length][];
        for (int i = 0; i < renderers.Length; ++i)
        {
            initialMaterials[i] = renderers[i].materials;
            lockedMaterials[i] = new Material[renderers[i].materials.Length];
            for (int j = 0; j < lockedMaterials[i].Length; ++j)
            {
                lockedMaterials[i][j] = lockedMaterial;
            }
        }

        initialScale = transform.localScale;
        transform.localScale = Vector3.zero;
    }

	// Update is called once per frame
	void Update ()
    {
        // Materials are reassigned only when a flag has changed since the last frame.
        if (unlocked != wasUnlocked || selected != wasSelected)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].materials = unlocked ? initialMaterials[i] : lockedMaterials[i];
            }

            wasUnlocked = unlocked;
            wasSelected = selected;
        }

        float scale = menuGridManager.selectedScale;
        if (selected && unlocked)
        {
            scale *= menuGridManager.zoomAnimationFactor;
        }
        // With the manager's defaults the target is initialScale times 1.3 when selected, pulsed
        // further by zoomAnimationFactor when also unlocked, and times 0.9 otherwise. The factor
        // Time.deltaTime * 8 closes a fixed share of the gap each frame.
        transform.localScale = Vector3.Lerp(transform.localScale, initialScale * (selected ? scale : menuGridManager.unselectedScale), Time.deltaTime * 8);
    }

    /// <summary>
    /// The branches are tested in order. A click on an unselected tile selects it, a click on a
    /// selected unlocked tile presses the action button, and a click on a selected locked tile
    /// tries to buy the car.
    /// </summary>
    void OnMouseOver()
    {
        if (Input.GetMouseButtonDown(0) && selected && unlocked)
        {
            menuGridManager.gui.TapActionButton(true);
        }
        else if (Input.GetMouseButtonDown(0) && !selected)
        {
            Game.instance.sound.whoop.Play();
            Game.instance.sound.click.Play();
            menuGridManager.UnselectAllCars();
            selected = true;

            // The buy label is collapsed and moved onto this tile; the manager's Update grows it
            // back only if shouldShowBuyLabel is true.
            menuGridManager.buyLabel.localScale = Vector3.zero;
            menuGridManager.buyLabel.position = transform.position;
            menuGridManager.shouldShowBuyLabel = !unlocked;
            menuGridManager.buyLabelPriceText.text = "$" + price;
            bool poor = Persistence.StashedCash < price;
            menuGridManager.buyLabelPossible.SetActive(!poor);
            menuGridManager.buyLabelImpossible.SetActive(poor);
            menuGridManager.gui.currentCarIndex = index;
            menuGridManager.gui.UpdateActionButtonAppearance();
        }
        else if (Input.GetMouseButtonDown(0) && !unlocked)
        {
            if (Persistence.UnlockThing(actualCar.characterID, price, false, true))
            {
                Game.instance.sound.carUnlock.Play();
                unlocked = true;
                menuGridManager.shouldShowBuyLabel = false;
                menuGridManager.gui.currentCarIndex = index;
                print("Bought " + name);
                menuGridManager.gui.UpdateActionButtonAppearance();
            }
            else
            {
                print("Didn't buy " + name);
            }
        }
    }
}
