using UnityEngine;
using UnityEngine.UI;

public class LoadIndicator : MonoBehaviour
{
    public Image bar;

    void Start()
    {
    }

    /// <summary>
    /// Progress runs from 0 to 1, matching the Image fill range.
    /// </summary>
    void Update()
    {
        // Set the fill to the progress ratio (0-1)
        if (bar != null)
        {
            bar.fillAmount = LevelManager.progress;
        }
    }
}
