// Stand-in for MB3_MeshBaker (Mesh Baker plugin; the real plugin is not available here).
/// <summary>
/// The mesh baker component.
/// </summary>
public class MB3_MeshBaker : MB3_MeshBakerCommon
{
}
