using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floating hit-chance label that tracks a world position on screen; the melee and ranged groups
/// can be shown independently.
/// </summary>
public class HitDisplay : MonoBehaviour
{
    public GameObject hitGroup;
    public GameObject rangeHitGroup;
    public Text hitText;
    public Text rangeHitText;

    public Vector3 position;
    public float offset;

    void Start()
    {
        // Hide the GameObjects.
        hitGroup.SetActive(false);
        rangeHitGroup.SetActive(false);
    }

    void Update()
    {
        // If visible, convert world space position to canvas and move the text.
        if (hitGroup.activeSelf || rangeHitGroup.activeSelf)
        {
            // Lifting the anchor by offset keeps the label above the target; the screen z is kept
            // so depth sorting still follows distance.
            Vector3 anchor = position;
            anchor.y += offset;
            Vector3 point = Camera.main.WorldToScreenPoint(anchor);
            transform.position = new Vector3(point.x, point.y, point.z);
        }
    }

    public void Hide()
    {
        // Hide the GameObject.
        hitGroup.SetActive(false);
        rangeHitGroup.SetActive(false);
    }

    /// <summary>
    /// The chance is shown as given, so 75 reads "75%"; the caller supplies an already-rounded
    /// percentage.
    /// </summary>
    public void ShowHitChance(int chance)
    {
        // Show the CanvasGroup with the total hit percentage.
        hitGroup.SetActive(true);
        hitText.text = chance.ToString() + "%";
    }

    public void ShowRangeHitChance(int chance)
    {
        // Show the CanvasGroup with the total hit percentage.
        rangeHitGroup.SetActive(true);
        rangeHitText.text = chance.ToString() + "%";
    }
}
