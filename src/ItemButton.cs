/*
 * Holds one item name for a menu list, loads its data asynchronously to fill the icon and
 * localised name, and forwards clicks to the owning MenuPanel. Init only stores the item and
 * panel, while Refresh clears the shown data and starts the load.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ItemButton : MonoBehaviour
{
    public Image icon;
    public Text label;
    public Image select;

    [HideInInspector]
    public bool assigned;

    protected string item;
    protected ItemData data;
    protected MenuPanel panel;
    protected int cost;
    /// <summary>
    /// True only when the stored item name is non-empty.
    /// </summary>
    protected bool valid;

    /// <summary>
    /// Check if this item button has valid content
    /// </summary>
    public bool Valid
    {
        get{
            return valid;
        }
    }

    /// <summary>
    /// Get the item this button holds
    /// </summary>
    /// <value>The item.</value>
    public string Item
    {
        get{
            return item;
        }
    }

    void Awake()
    {
        // The selection highlight starts hidden until SetSelected turns it on.
        if(select != null)
            select.enabled = false;
    }

    public int GetCost()
    {
        return cost;
    }

    public void SetSelected(bool value)
    {
        if(select != null)
            select.enabled = value;
    }

    public virtual void Init(MenuPanel panel, string item)
    {
        this.item = item;
        this.panel = panel;
        valid = false;

        if (!string.IsNullOrEmpty(item))
        {
            valid = true;
        }
    }

    public virtual void Refresh(string item = null)
    {
        this.item = item;
        data = null;
        icon.enabled = false;
        valid = false;

        if (!string.IsNullOrEmpty(item))
        {
            valid = true;
        }

        // An earlier load still pending is stopped, so it cannot finish last with the old item.
        StopAllCoroutines();
        // Unity cannot start a coroutine on an inactive object, so an inactive button keeps its
        // icon hidden until a later Refresh while active.
        if(gameObject.activeInHierarchy)
            StartCoroutine(LoadData(item));
    }


    public IEnumerator LoadData(string item)
    {

        if (!string.IsNullOrEmpty(item))
        {
            ItemRequest request = Equipment.GetItemDataAsync(item);
            // A null request ends the load with the icon still hidden.
            if (request == null)
                yield break;

            // Polls once per frame until the asset is ready.
            while (!request.isDone)
            {
                yield return null;
            }

            data = request.asset;

            icon.sprite = data.icon;
            icon.enabled = true;

            label.text = Localisation.GetString("t.item.name." + data.name);
        }
    }

    public virtual void Click()
    {
        panel.Select(gameObject);
    }
}
