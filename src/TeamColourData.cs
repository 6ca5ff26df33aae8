/*
 * Asset holding a single serialised list of colours.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName="colours", menuName="Core/TeamColourData", order=5)]
public class TeamColourData : ScriptableObject {
    public List<Color> colours;
}
