using UnityEngine;
using UnityEngine.UI;

/** Class for controlling single warrior statistics. */
public class MoveStatItem : StatItem {

    /** UI element to show movement distance. */
    public Text moveLabel;

    /** UI element to show running distance. */
    public Text runLabel;

    /** Centralised startup for UI elements. */
    void Awake() {

        moveLabel.text = string.Empty;
        runLabel.text = string.Empty;

    }   // Awake

    /** Updater to refresh UI elements with new data values. */
    public void Apply(MoveStatType type, int value, int mod = 0) {

        Text label;
        if (type == MoveStatType.Run) {

            label = runLabel;

        } else {

            label = moveLabel;

        }   // else

        // The label is cleared first so the += below builds a fresh string from the sum. For
        // example, value 4 and mod 2 show "6".
        label.text = string.Empty;
        label.text += (value + mod);

        // The colour follows the sign of the modifier alone, not the value shown.
        label.color = mod > 0 ? positive : mod < 0 ? negative : neutral;

    }   // Apply

}   // MoveStatItem
