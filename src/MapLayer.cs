/*
 * When this object's own MapGhost is enabled, Refresh turns off every other MapGhost beneath it,
 * so HideMapPieces falls back to ghosting the layer as one unit.
 */
using UnityEngine;

public class MapLayer : MonoBehaviour
{
    public MapLayer()
    {
    }

    /// <summary>
    /// Disables ghost in children when layer is shown or hidden
    /// </summary>
    public void Refresh()
    {
        DisableGhostsInChildren();
    }

    private void DisableGhostsInChildren()
    {
        MapGhost[] ghosts = gameObject.GetComponentsInChildren<MapGhost>(true);
        MapGhost me = gameObject.GetComponent<MapGhost>();
        if (me.enabled == true)
        {
            for (int i = 0; i < ghosts.Length; i++)
            {
                if (ghosts[i] != me)
                {
                    ghosts[i].enabled = false;
                }
            }
        }
    }
}
