using UnityEngine;

/** Panel to show resource counters. */
public class ResourcePanel : MonoBehaviour {

    public GameObject gold;
    public GameObject skills;
    public GameObject fate;

    // Track resources for consistent display.
    static private int currentGold = 0;
    static private int currentSkillPoints = 0;
    static private int currentFate = 0;

    /** Centralised reset when the panel opens. */
    public void Reset() {

        if (gold) {
            gold.SetActive(false);
        }

        if (skills) {
            skills.SetActive(false);
        }

        if (fate) {
            fate.SetActive(false);
        }

    }

    /** Helper function for rendering gold counter. */
    public void DisplayGold(int amount) {

        if (gold) {

            Display(gold, currentGold, amount);

            // The stored value only updates when the gold object exists, so the next count starts
            // from the last value actually shown.
            currentGold = amount;

        }
    }

    /** Helper function for rendering skill points counter. */
    public void DisplaySkillPoints(int amount) {

        if (skills) {

            Display(skills, currentSkillPoints, amount);

            currentSkillPoints = amount;

        }

    }   // DisplaySkillPoints

    /** Helper function for rendering fate points counter. */
    public void DisplayFate(int amount) {

        if (fate) {

            Display(fate, currentFate, amount);

            currentFate = amount;

        }

    }   // DisplayFate

    private void Display(GameObject obj, int start, int amount) {

        obj.SetActive(true);

        CounterText counter = obj.GetComponentInChildren<CounterText>();
        counter.UpdateText(start, amount);

        InactiveDelayed delayedSound = obj.GetComponentInChildren<InactiveDelayed>(true);

        // The sound only plays when the value really changed.
        if (delayedSound && amount != start) {

            delayedSound.Activate();

        }

    }

}   // ResourcePanel
