using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Removes all materials on child renderers an replaces each with 
/// a standard shader that is alpha enabled
/// Use it for hiding map pieces that are between warrior and camera
/// Don't use it for trees, bushes or other stuff that warriors don't hide behind
/// </summary>
public class MapGhost : MonoBehaviour
{
#region VARS
    private Material ghostMaterial;
    private List<Renderer> renderList = new List<Renderer>();
    private Dictionary<Renderer, Material[]> materials = new Dictionary<Renderer, Material[]>();
#endregion

#region UNITY_API
    void Awake()
    {
        // A copy of the loaded material, so each ghost has its own instance.
        ghostMaterial = new Material( Resources.Load<Material>("Ghost") );
    }

    // Use this for initialization
    void Start()
    {
        // Originals are only captured when enabled at Start; a ghost enabled later has nothing to
        // show or hide.
        if( enabled )
        {
			renderList.AddRange( gameObject.GetComponentsInChildren<Renderer>(false) );
            for( int i = 0; i < renderList.Count; i++ )
            {
                materials.Add(renderList[i], renderList[i].sharedMaterials);
            }
        }
    }


    void Update()
    {
    }
#endregion
	
#region PUBLIC_API
    public void Show()
    {
        if( enabled )
        {
            for( int i = 0; i < renderList.Count; i++ )
            {
                // Restores the shared materials captured at Start.
                renderList[i].materials = materials[renderList[i]];
            }
        }
    }

    public void Hide()
    {
        if( enabled )
        {
            for( int i = 0; i < renderList.Count; i++ )
            {
                // Keeps the material count so every submesh is drawn with the ghost material.
                int m = materials[renderList[i]].Length;
                Material[] mats = new Material[m];
                for (int j = 0; j < m; j++)
                {
                    mats[j] = ghostMaterial;
                }
                renderList[i].materials = mats;
            }
        }
    }
#endregion
}
