// Stand-in for MB3_MeshBakerCommon (Mesh Baker plugin; the real plugin is not available here). Builds no mesh.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combines objects into one mesh. Here the combined mesh is an empty child object, created by
/// Apply as the first child of the baker's transform.
/// </summary>
public class MB3_MeshBakerCommon : MB3_MeshBakerRoot
{
    private GameObject resultObject;

    /// <summary>
    /// Adds and removes objects from the combined set; true when it worked.
    /// </summary>
    public virtual bool AddDeleteGameObjects(GameObject[] gos, GameObject[] deleteGOs, bool disableRendererInSource = true)
    {
        if (deleteGOs != null)
        {
            foreach (GameObject go in deleteGOs)
            {
                objsToMesh.Remove(go);
            }
        }

        if (gos != null)
        {
            foreach (GameObject go in gos)
            {
                if (go != null && !objsToMesh.Contains(go))
                {
                    objsToMesh.Add(go);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Makes the combined mesh's object (once) as the first child of this transform.
    /// </summary>
    public virtual void Apply(object uv2GenerationMethod = null)
    {
        if (resultObject == null)
        {
            resultObject = new GameObject(name + "-mesh");
            resultObject.transform.SetParent(transform, false);
        }

        resultObject.transform.SetSiblingIndex(0);
    }

    public virtual void ClearMesh()
    {
        objsToMesh.Clear();
    }
}
