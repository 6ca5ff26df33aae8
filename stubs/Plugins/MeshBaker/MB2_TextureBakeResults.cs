// Stand-in for MB2_TextureBakeResults (Mesh Baker plugin; the real plugin is not available here). Holds no atlas.
using UnityEngine;

/// <summary>
/// The result of a texture bake: the material the combined meshes use.
/// </summary>
public class MB2_TextureBakeResults : ScriptableObject
{
    public Material resultMaterial;
}
