using UnityEngine;

/// <summary>
/// A menu background texture that the menu screen shows on main panels and hides on sub panels.
/// </summary>
public class CandleFlicker : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
