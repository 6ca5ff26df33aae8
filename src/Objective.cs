/*
 * Base objective holding a draw flag that subclasses extend in SetVisible.
 */
using UnityEngine;

/// <summary>
/// Scenario objectives
/// </summary>
public class Objective : MonoBehaviour
{
    [HideInInspector]
    public bool draw = false;

    public virtual void SetVisible(bool value)
    {
        draw = value;
    }
}
