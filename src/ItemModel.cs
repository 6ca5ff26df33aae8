/*
 * Attaches one ItemSlot value, editable in the inspector, to a scene object.
 */
using UnityEngine;

public class ItemModel : MonoBehaviour
{
    public ItemSlot slot;
}
