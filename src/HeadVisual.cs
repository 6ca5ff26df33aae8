/*
 * Component holding a head's icon sprite and its hair prefabs, indexed by CharacterData.hair.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeadVisual:MonoBehaviour {
    public Sprite icon;
    public List<GameObject> hairTypes;
}
