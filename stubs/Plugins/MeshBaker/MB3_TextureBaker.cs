// Stand-in for MB3_TextureBaker (Mesh Baker plugin; the real plugin is not available here). Builds no atlas.
using System.Collections;
using DigitalOpus.MB.Core;
using UnityEngine;

/// <summary>
/// Combines the textures of objsToMesh into one atlas material. Here the bake only hands the
/// result material to the bake results.
/// </summary>
public class MB3_TextureBaker : MB3_MeshBakerRoot
{
    public class CreateAtlasesCoroutineResult
    {
        public bool success;
        public bool isFinished;
    }

    public Material resultMaterial;

    /// <summary>
    /// Takes one frame, then reports success.
    /// </summary>
    public IEnumerator CreateAtlasesCoroutine(ProgressUpdateDelegate progressInfo, CreateAtlasesCoroutineResult coroutineResult, bool saveAtlasesAsAssets = false, object editorMethods = null, float maxTimePerFrame = 0.01f)
    {
        if (progressInfo != null)
        {
            progressInfo("Creating atlases", 0f);
        }

        yield return null;

        if (textureBakeResults == null)
        {
            textureBakeResults = ScriptableObject.CreateInstance<MB2_TextureBakeResults>();
        }

        textureBakeResults.resultMaterial = resultMaterial;
        if (progressInfo != null)
        {
            progressInfo("Done", 1f);
        }

        coroutineResult.success = true;
        coroutineResult.isFinished = true;
    }
}
