/*
 * Renders a character's head, plus a helmet or hair, to a PNG portrait cached under persistent
 * data, keyed by a hash of the chosen prefab names. GetHash computes the key alone so callers can
 * test the cache. AddHeadData computes the same key, stores it in the hash field and fills
 * headItems. RenderToTexture must then run on the same instance: it skips work if the PNG already
 * exists, otherwise it instantiates headItems under headGroup and hands off to Render, which
 * captures renderCamera's target texture, writes the file and destroys the instances.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using System.Text;
using AssetBundles;
using System.Linq;
using System.IO;
using UnityEngine.Events;

public class HeadRenderer:MonoBehaviour
{
    /// <summary>
    /// Render reads pixels from this camera's targetTexture, so the camera needs one assigned.
    /// </summary>
    public Camera renderCamera;
    public GameObject headGroup;

    /// <summary>
    /// Holds prefabs, not instances, chosen by AddHeadData; the list is cleared each time
    /// AddHeadData starts.
    /// </summary>
    public List<GameObject> headItems;

    /// <summary>
    /// Scratch list used by Render; it is created in Start, so Render needs Start to have run
    /// first.
    /// </summary>
    List<GameObject> toRemove;

    /// <summary>
    /// Cache key set by AddHeadData and used by RenderToTexture and Render as the PNG file name.
    /// </summary>
    string hash;

    static string cachePath { get { return Application.persistentDataPath + "/cache/"; } }

    void Start()
    {
        toRemove = new List<GameObject>();
    }

    /// <summary>
    /// Deletes the whole cache folder, and every cached portrait in it, recursively.
    /// </summary>
    public static void ClearCache()
    {
        if(Directory.Exists(cachePath))
        {
            Directory.Delete(cachePath, true);
        }
    }

    /// <summary>
    /// Builds the key string headPrefabName + "_" + (helmet model name, hair name, or "none") and
    /// hashes it with Api.GetHash; for example, head prefab "h1" with no helmet and hair -1 gives
    /// "h1_none". Relies on WarbandTemplate having preloaded the warband. On any load failure it
    /// logs and ends without calling callback.
    /// </summary>
    public static IEnumerator GetHash(CharacterData data, UnityAction<string> callback)
    {
        StringBuilder sb = new StringBuilder();

        WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(WarbandTemplate.GetWarbandStringFromType(data.warband));
        WarriorTemplateData template = warbandTemplate.GetWarriorTemplate(data.template);
        HeadData headData = template.GetHeadAsset(data.head);

        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(headData.bundle, headData.visual, typeof(GameObject));
        if (operation == null)
        {
            Debug.LogError("failed to load " + headData.visual + " from " + headData.bundle + " bundle");
            yield break;
        }

        while (!operation.IsDone())
        {
            yield return null;
        }

        GameObject headPrefab = operation.GetAsset<GameObject>( );
        HeadVisual headVisual = headPrefab.GetComponent<HeadVisual>( );

        sb.Append(headPrefab.name);
        sb.Append("_");

        // A head-slot item takes precedence over hair, in the same order as AddHeadData, so both
        // produce the same key.
        string headItem = data.items.GetSlotItem(ItemSlot.Head);
        if (!string.IsNullOrEmpty(headItem))
        {
            ItemRequest itemRequest = Equipment.GetItemDataAsync(headItem);
            if (itemRequest == null)
            {
                Debug.LogError("failed to load "+headItem+" from bundle");
                yield break;
            }

            while (!itemRequest.isDone)
            {
                yield return null;
            }

            var itemData = itemRequest.asset;

            // The variant is picked by warrior template and warband name, the same arguments
            // AddHeadData uses.
            GameObject model = itemData.GetModelVariant(new string[] { data.template, WarbandTemplate.GetWarbandStringFromType(data.warband) });
            
            sb.Append(model.name);
           
        }
        else if (data.hair > -1)
        {
            // hair is used directly as an index into hairTypes; -1 means no hair, and a null entry
            // contributes "none".
            GameObject hairObject = headVisual.hairTypes[data.hair];
            sb.Append(hairObject ? hairObject.name : "none");
            
        }
        else
        {
            sb.Append("none");
        }

        string hash = Api.GetHash(sb.ToString());

        if (callback != null)
        {
            callback.Invoke(hash);
        }
    }

    /// <summary>
    /// Performs the same lookups and builds the same key as GetHash, but also records the prefabs
    /// to render. It must finish before RenderToTexture, which uses both headItems and hash.
    /// </summary>
    public IEnumerator AddHeadData(CharacterData data)
    {
        headItems.Clear();

        StringBuilder sb = new StringBuilder();

        WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(WarbandTemplate.GetWarbandStringFromType(data.warband));
        WarriorTemplateData template = warbandTemplate.GetWarriorTemplate(data.template);
        HeadData headData = template.GetHeadAsset(data.head);
        
        AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(headData.bundle, headData.visual, typeof(GameObject));
        if (operation == null)
        {
            Debug.LogError("failed to load " + headData.visual + " from " + headData.bundle + " bundle");
            yield break;
        }

        while(!operation.IsDone())
        {
            yield return null;
        }

        GameObject headPrefab = operation.GetAsset<GameObject>();
        HeadVisual headVisual = headPrefab.GetComponent<HeadVisual>();

        headItems.Add(headPrefab);

        sb.Append(headPrefab.name);
        sb.Append("_");

        string headItem = data.items.GetSlotItem(ItemSlot.Head);
        if (!string.IsNullOrEmpty(headItem))
        {
            ItemRequest itemRequest = Equipment.GetItemDataAsync(headItem);
            if (itemRequest == null)
            {
                Debug.LogError("failed to load " + headItem + " from bundle");
                yield break;
            }

            while(!itemRequest.isDone)
            {
                yield return null;
            }

            ItemData itemData = itemRequest.asset;

            GameObject model = itemData.GetModelVariant( new string[] { data.template, WarbandTemplate.GetWarbandStringFromType(data.warband) });
            sb.Append(model.name);
            headItems.Add(model);

            // A closed helmet drops the head prefab from headItems so only the helmet is rendered;
            // an open helmet keeps both.
            HelmetVisual helmet = model.GetComponent<HelmetVisual>( );
            if (helmet && helmet.closed)
            {
                headItems.Remove(headPrefab);
            }
        } else if(data.hair > -1)
        {
            GameObject hairObject = headVisual.hairTypes[data.hair];
            sb.Append(hairObject ? hairObject.name : "none");
            // A null hair entry still adds "none" to the key but adds nothing to render.
            if (hairObject)
            {
                headItems.Add(hairObject);
            }
        }
        else
        {
            sb.Append("none");
        }

        hash = Api.GetHash(sb.ToString());

        Debug.Log("adding: " + sb.ToString());
    }

    public IEnumerator RenderToTexture()
    {
        int layer = LayerMask.NameToLayer("Portrait");
        
        // A cached PNG for this hash means the portrait is already on disk, so nothing is
        // instantiated or rendered.
        if (System.IO.File.Exists(cachePath + hash + ".png"))
        {
            Debug.Log("file already exists");
            yield break;
        }

		// Instances are parented under headGroup with their local transforms kept; each
		// MeshRenderer is enabled and moved to the Portrait layer before capture.
		for( int i = 0; i < headItems.Count; ++i ) {
			GameObject go = Object.Instantiate( headItems[i], headGroup.transform, false );
			MeshRenderer[] meshRendereres = go.GetComponentsInChildren<MeshRenderer>( );
			for( int j = 0; j < meshRendereres.Length; ++j ) {
				meshRendereres[j].enabled = true;
				meshRendereres[j].gameObject.layer = layer;
			}
		}

        yield return Render();
    }
    
    /// <summary>
    /// Captures one frame from renderCamera into its RenderTexture, copies it to a Texture2D, saves
    /// it as hash.png, and then clears headGroup.
    /// </summary>
    IEnumerator Render()
    {
        renderCamera.Render();
        // Waiting for the end of the frame lets rendering finish before ReadPixels runs.
        yield return new WaitForEndOfFrame();

        RenderTexture _destinationTexture = renderCamera.targetTexture;
        Texture2D tempTexture = new Texture2D(_destinationTexture.width, _destinationTexture.height, TextureFormat.ARGB32, true);
        // ReadPixels reads from the active RenderTexture, so it is set for the copy and reset to
        // null afterwards.
        RenderTexture.active = _destinationTexture;
        tempTexture.ReadPixels(new Rect(0, 0, _destinationTexture.width, _destinationTexture.height), 0, 0, true);
        RenderTexture.active = null;
        tempTexture.Apply();

        byte[] bytes = tempTexture.EncodeToPNG();
        // The temporary texture is destroyed once encoded, since only the PNG bytes are kept.
        Object.Destroy(tempTexture);

        if(Directory.Exists(cachePath) == false)
        {
            Directory.CreateDirectory(cachePath);
        }
        System.IO.File.WriteAllBytes(cachePath + hash+".png", bytes);

        // Children are collected first because DestroyImmediate detaches them at once, which would
        // shift indices while looping over childCount.
        toRemove.Clear();
        for (int i = 0; i < headGroup.transform.childCount; ++i)
        {
            toRemove.Add(headGroup.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < toRemove.Count; ++i)
        {
            DestroyImmediate(toRemove[i]);
        }
    }
}
