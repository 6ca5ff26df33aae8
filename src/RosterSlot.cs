/*
 * Drop target that holds a roster button as its first child; a drop swaps characters between that
 * button and the dragged one, and both buttons stay where they are.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class RosterSlot : MonoBehaviour, IDropHandler
{
    public RosterButton Item
    {
        get
        {
            if (transform.childCount > 0)
            {
                return transform.GetChild(0).gameObject.GetComponent<RosterButton>();
            }
            return null;
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (RosterButton.movingButton.Valid(this.Item))
        {
            // Stored first because the next call replaces this button's character.
            CharacterData data = this.Item.Data;
            this.Item.SetupCharacter(RosterButton.movingButton.Data);
            RosterButton.movingButton.SetupCharacter(data);
        }
    }
}
