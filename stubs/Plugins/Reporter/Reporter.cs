// Stand-in for Reporter (in-game log viewer plugin; the real plugin is not available here). Draws nothing.
using UnityEngine;

/// <summary>
/// The log viewer: doShow opens it; it has no GUI here.
/// </summary>
public class Reporter : MonoBehaviour
{
    public bool show;

    public void doShow()
    {
        show = true;
    }

    public void OnGUIDraw()
    {
    }
}
