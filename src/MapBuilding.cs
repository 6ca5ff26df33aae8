using UnityEngine;

/// <summary>
/// Building that can be inflated and deflated so warriors can be placed inside
/// </summary>
public class MapBuilding : MonoBehaviour
{
    /// <summary>
    /// Inflate and Deflate do nothing here.
    /// </summary>
    public MapBuilding()
    {
    }
 
    public void Inflate()
    {
    }

    public void Deflate()
    {
    }
}
