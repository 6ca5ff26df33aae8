/*
 * Shows one purchasable product as a button with its icon and localized price. All instances share
 * one static selection, so only one button is toggled on at a time. Toggle only moves that
 * highlight; Select also moves it and then reports the product to the callback given to Init.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;

public class ProductButton : MonoBehaviour {

    public Image icon;
    public Text cost;

    private GameProduct product;

    private UnityAction<GameProduct, bool> callback;

    /// <summary>
    /// Static, so every ProductButton shares it; the previous button is switched off before this
    /// one takes its place.
    /// </summary>
    private static ToggleButton selected = null;

    public void Init(GameProduct product, ProductMetadata metadata, UnityAction<GameProduct, bool> callback) {

        this.product = product;
        this.callback = callback;

        icon.sprite = product.icon;
        cost.text = metadata.localizedPriceString;

    }

    public void Toggle() {

        if (selected) {
            selected.SetToggle(false);
        }
        selected = GetComponent<ToggleButton>();
        selected.SetToggle(true);
    }

    public void Select() {

        if (selected) {
            selected.SetToggle(false);
        }
        selected = GetComponent<ToggleButton>();
        selected.SetToggle(true);

        // A null callback just skips the report.
        if (callback != null) {
            callback(product, true);
        }

    }

}
