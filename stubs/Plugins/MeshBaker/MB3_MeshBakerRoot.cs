// Stand-in for MB3_MeshBakerRoot (Mesh Baker plugin; the real plugin is not available here).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Common part of the bakers: the bake results and the objects to combine.
/// </summary>
public class MB3_MeshBakerRoot : MonoBehaviour
{
    public MB2_TextureBakeResults textureBakeResults;

    public List<GameObject> objsToMesh = new List<GameObject>();

    public virtual List<GameObject> GetObjectsToCombine()
    {
        return objsToMesh;
    }
}
