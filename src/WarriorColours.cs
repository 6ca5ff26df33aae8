/*
 * Colour palette asset; Get returns white for an index at or past the end instead of throwing.
 */
using UnityEngine;

[CreateAssetMenu(fileName="warrior_colours", menuName="Core/Warrior Colours", order=5)]
public class WarriorColours : ScriptableObject {
    public Color[] colours;

    public Color Get(int index) {
        if (index < colours.Length) {
            return colours[index];
        }

        return Color.white;
    }

    public int Count() {
        return colours.Length;
    }
}
