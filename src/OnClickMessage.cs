using UnityEngine;

/// <summary>
/// Marks a menu panel as clickable; property ("main" or "sub") tells the menu screen how to show
/// its background.
/// </summary>
public class OnClickMessage : MonoBehaviour
{
    public string property;
}
