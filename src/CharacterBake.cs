/*
 * Combines a character's parts into one baked mesh, using the MB3 texture and mesh bakers on the
 * same object. Callers register parts with AddMesh and then run Bake as a coroutine. When combine
 * is set, Bake creates the bake results and a Custom/Character material on first use, builds
 * texture atlases, and passes the combined objects to the mesh baker. The previous baked object is
 * destroyed first, and the new one is taken from this transform's first child.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DigitalOpus.MB.Core;

public class CharacterBake : MonoBehaviour 
{
	public bool combine;
	private MB3_TextureBaker textureBaker;
	private MB3_MeshBaker meshBaker;
    private MB2_TextureBakeResults textureBakeResults;
    private Material resultMaterial;
    private GameObject bakedMesh;

    public GameObject BakedMesh
    {
        get { return bakedMesh; }
    }

	void Awake () 
	{
		textureBaker = GetComponent<MB3_TextureBaker>();
		meshBaker = GetComponent<MB3_MeshBaker>();
	}

	public IEnumerator Bake()
    {
		if(combine)
        {
            if (textureBakeResults == null)
            {
                textureBakeResults = ScriptableObject.CreateInstance<MB2_TextureBakeResults>();
            }

            if (resultMaterial == null)
            {
                resultMaterial = new Material(Shader.Find("Custom/Character"));
            }

            yield return BakeMeshes();
		}
	}

    public void AddMesh(GameObject mesh)
    {
        // Skips objects already listed, so repeated calls don't add the same part twice.
        if (!textureBaker.objsToMesh.Contains(mesh))
            textureBaker.objsToMesh.Add(mesh);
    }

    public void ClearMeshes()
    {
        textureBaker.objsToMesh.Clear();
    }

    private IEnumerator BakeMeshes()
	{
        if(bakedMesh)
        {
            Destroy(bakedMesh);
        }

        textureBaker.textureBakeResults = textureBakeResults;
        textureBaker.resultMaterial = resultMaterial;

        MB3_TextureBaker.CreateAtlasesCoroutineResult result = new MB3_TextureBaker.CreateAtlasesCoroutineResult();

        // The atlas coroutine fills result, and only a successful result leads to the mesh step.
        yield return textureBaker.CreateAtlasesCoroutine(BakeProgess, result);
        
        if (result.success)
        {
            meshBaker.ClearMesh();
            meshBaker.textureBakeResults = textureBaker.textureBakeResults;

            if (meshBaker.AddDeleteGameObjects(textureBaker.GetObjectsToCombine().ToArray(), null, true))
            {
                meshBaker.Apply();

                // Takes child 0 of this transform as the mesh baker's output.
                Transform baked = transform.GetChild(0);

                bakedMesh = baked.gameObject;
            }
        }
        else
        {
            Debug.LogError("failed");
        }
    }

    private void BakeProgess( string msg, float progress )
    {
    }
}
