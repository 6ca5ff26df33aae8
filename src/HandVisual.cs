/*
 * Component that tags a hand GameObject with a HandType value.
 */
using UnityEngine;

public class HandVisual:MonoBehaviour {
    public HandType handType;
}
