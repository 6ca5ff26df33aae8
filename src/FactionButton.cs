/*
 * Holds a faction's warband type, exposed read-only through warbandType, and shows its sprite once
 * Init runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionButton : MonoBehaviour 
{
    public Image icon;

    WarbandType type;
    public WarbandType warbandType
    {
        get { return type; }
    }

    public void Init(WarbandType type, Sprite sprite)
    {
        this.type = type;
        icon.sprite = sprite;
    }
}
