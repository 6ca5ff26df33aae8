/*
 * Styles a skill button from its state and an optional group progress count: it colours the label,
 * shows the lock icon, and switches the toggle on when the skill or its whole group is complete.
 * Awake must run first, because it hides the count and fetches the ToggleButton that Init uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillButton : MonoBehaviour
{
    public Text label;
    public Image icon;
    public Image locked;
    public Text count;
    public Color availableTextColor;
    public Color unlockedTextColor;
    public Color lockedTextColor;

    private ToggleButton toggle;

    void Awake()
    {
        count.gameObject.SetActive(false);
        toggle = GetComponent<ToggleButton>();
    }

    /// <summary>
    /// skillCount holds completed members in x and group size in y; (0,0) marks an ungrouped skill
    /// and shows no counter.
    /// </summary>
    public void Init(SkillState state, Vector2 skillCount)
    {
        bool unlocked = false;
        locked.gameObject.SetActive(false);

        switch (state)
        {
            case SkillState.Locked:
                label.color = lockedTextColor;
                locked.gameObject.SetActive(true);
                break;
            case SkillState.Available:
                label.color = availableTextColor;
                break;
            case SkillState.Unlocked:
                label.color = unlockedTextColor;
                unlocked = true;
                break;
        }

        int completed = (int)skillCount.x;
        int size = (int)skillCount.y;

        if (size > 0)
        {
            count.text = completed.ToString() + "/" + size.ToString();
            count.gameObject.SetActive(true);
            // For a group, completion replaces the state check: 2/3 leaves the toggle off even
            // when the state is Unlocked, and 3/3 turns it on.
            unlocked = completed == size;
            count.color = state == SkillState.Locked ? lockedTextColor : (completed == size ? unlockedTextColor : availableTextColor);
        }

        if (unlocked)
        {
            toggle.SetToggle(true);
        }
    }
}
