using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/** Panel to show character rank details in the roster. */
public class RankInfoPanel : MonoBehaviour {

    /** Text of the label we want to show. */
    public Text labelText;

    /** Long description for the skill. */
    public Text descriptionText;

    /** Container for our skill history items. */
    public GameObject historyGroup;

    // A list of our available skill rows.
    private List<GameObject> historyItems = new List<GameObject>();

    /** Initialiser for our rank panel. */
    public void Init(CharacterData data) {

        // Skill items from any earlier character are removed before the new ones are added.
        ClearHistoryItems();

        // Show every skill that isn't a plain attribute.
        for (int i = 0; i < data.skills.Count; i++) {

            SkillData skill = Skills.FindSkill(data.skills[i], data.trees);

            // Skills that cannot be found, and attribute skills, get no item.
            if (skill != null && skill.type != SkillType.Stat) {

                historyItems.Add(AddSkillItem(skill));

            }

        }

        LocalisedText localised = labelText.GetComponent<LocalisedText>();
        // The label text is built from a localised template using the level parameter.
        localised.SetParameters(new Dictionary<string, System.Object>() {
            {"level", data.level},
        });
        localised.UpdateText();

    }

    private void ClearHistoryItems() {

        for (int i = 0; i < historyItems.Count; i++) {
            // Destroy is deferred to the end of the frame, so clearing the list straight away is
            // fine.
            Destroy(historyItems[i].gameObject);
        }

        historyItems.Clear();

    }

    // Add a skill icon to the group
    private GameObject AddSkillItem(SkillData skill) {

        // The prefab is loaded by name from Resources on every call.
        GameObject item = Instantiate(Resources.Load("SkillItem")as GameObject);

        Image image = item.GetComponent<Image>();
        if (image) {
            image.sprite = skill.icon;
        }

        item.transform.SetParent(historyGroup.transform, false);

        return item;
    }

    /** Callback function for our close button. */
    public void Close() {

        // Lightweight, no need for SendMesssageUpwards.
        gameObject.SendMessage("Hide");

    }   // Close
}
