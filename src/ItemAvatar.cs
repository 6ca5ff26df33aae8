using UnityEngine;
using System.Collections;

public class ItemAvatar : MonoBehaviour
{
    GameObject model;

    public void Init(string itemName)
    {
        // The previous model, and any load still running, is cleared first so only one model sits
        // under this transform.
        Clear();
        StartCoroutine(LoadModel(itemName));
    }

    public void Clear()
    {
        StopAllCoroutines();
        if (model != null)
        {
            Destroy(model);
        }
    }

    /// <summary>
    /// Waits on the request each frame; a null request or a missing shop model leaves the avatar
    /// empty.
    /// </summary>
    IEnumerator LoadModel(string itemName)
    {
        ItemRequest itemRequest = Equipment.GetItemDataAsync(itemName);
        if (itemRequest == null)
            yield break;
        while (!itemRequest.isDone)
        {
            yield return null;
        }
        if (itemRequest.asset.shopModel)
        {
            model = Instantiate(itemRequest.asset.shopModel);
            model.transform.SetParent(transform, false);
        }
    }
}
