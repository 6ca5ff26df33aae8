/*
 * Shows a skill's localised name, description and prerequisite lines. Each Show destroys the
 * previous lines and builds new text: list dependencies give one alternative per found skill, stat
 * dependencies give a stat label and threshold, and a skill with no dependencies gives a "none"
 * line. It then makes one prefab copy per line under listGroup, resets the scrollbar and fades in.
 * Awake must run first, because it creates the lines list and finds the fade and canvas
 * components.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class SkillInfoPanel : MonoBehaviour
{
    public Text nameLabel;
    public Text descLabel;
    public GameObject infoTextPrefab;
    public GameObject listGroup;
    public Scrollbar scroll;

    private FadeAnim fadeAnim;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Line objects made by the last Show, destroyed at the start of the next one.
    /// </summary>
    private List<GameObject> lines;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        fadeAnim = GetComponent<FadeAnim>();
        lines = new List<GameObject>();
    }

    void ClearLines()
    {
        for (int i = 0; i < lines.Count; i++)
        {
            Destroy(lines[i]);
        }

        lines.Clear();
    }

    public void Show(SkillTreeData tree, SkillData skill)
    {
        if (nameLabel != null)
        {
            nameLabel.text = Localisation.GetString("t.skills.name." + skill.id);
        }

        if (descLabel != null)
        {
            descLabel.text = Localisation.GetString("t.skills.desc." + skill.id);
        }

        ClearLines();
        List<string> infoTexts = new List<string>();

        if (skill.dependencies.Count > 0)
        {
            for (int i = 0; i < skill.dependencies.Count; i++)
            {
                SkillDependency dep = skill.dependencies[i];

                switch (dep.dependencyType)
                {
                    case SkillDependencyType.List:
                        for (int n = 0; n < dep.items.Count; n++)
                        {
                            SkillData s = tree.FindSkill(dep.items[n]);

                            if (s != null)
                            {
                                string text = Localisation.GetString("t.skills.name." + s.id);

                                // Every item but the last in dep.items gets ", or": [a, b, c]
                                // gives "A, or", "B, or", "C".
                                if (n < dep.items.Count - 1)
                                {
                                    text += ", or";
                                }

                                infoTexts.Add(text);
                            }
                        }
                        break;
                    case SkillDependencyType.Stat:
                        // Only items[0] names the stat, followed by the threshold, as in "<label>
                        // 3".
                        string line = Localisation.GetString("t.stat.label." + dep.items[0]);
                        line += " " + dep.threshold;
                        infoTexts.Add(line);
                        break;
                }
            }
        }
        else
        {
            infoTexts.Add(Localisation.GetString("t.loadout.label.none"));
        }

        for (int i = 0; i < infoTexts.Count; i++)
        {
            GameObject lineObject = Instantiate(infoTextPrefab);
            lineObject.SetActive(true);
            Text line = lineObject.GetComponent<Text>();
            line.text = infoTexts[i];
            lineObject.transform.SetParent(listGroup.transform, false);
            lines.Add(lineObject);
        }

        scroll.value = 1.0f;
        // The object is activated before fading, since the fade runs on this object.
        gameObject.SetActive(true);
        fadeAnim.Show();
    }

    public void Hide()
    {
        // A fade-out starts only while the panel is visible, so hiding an already hidden panel
        // does nothing.
        if (canvasGroup.alpha != 0.0f)
        {
            fadeAnim.Hide();
        }
    }
}
