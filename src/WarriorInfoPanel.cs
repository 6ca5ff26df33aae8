/*
 * Shows a warrior's name, status, template label, level and progress toward the next level. Awake
 * makes the panel transparent. Init fills the labels and fades the panel in, while Refresh only
 * refills them. Each label is optional and is skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WarriorInfoPanel : MonoBehaviour
{
    public Text nameLabel;
    public Text statusLabel;
    public Text leaderLabel;
    public Text levelLabel;
    public Image xpBar;
    public Text xpAmount;

    private CanvasGroup canvasGroup;

    void Awake()
    {
        this.canvasGroup = GetComponent<CanvasGroup>();

        if(this.canvasGroup != null)
        {
            // Starting at zero alpha lets the first Init fade the panel in instead of popping it
            // on screen.
            this.canvasGroup.alpha = 0.0f;
        }
    }

    public void Init(CharacterData data)
    {
        SetupLabels(data);

        // Coroutines cannot start on an inactive object, so the fade is skipped then and the panel
        // keeps its current alpha.
        if (gameObject.activeInHierarchy && this.canvasGroup != null)
        {
            StartCoroutine(Fade.FadeCanvasGroup(this.canvasGroup, 1.0f, 0.25f));
        }
    }

    void SetupLabels(CharacterData data)
    {
        if (this.nameLabel != null)
        {
            this.nameLabel.text = data.GetName();
        }

        if (this.statusLabel != null)
        {
            // Death is checked first, so a dead warrior who still has injury turns shows as dead.
            if(data.dead)
            {
                this.statusLabel.text = Localisation.GetString("t.status.label.dead");
            }
            else if (data.injury > 0)
            {
                this.statusLabel.text = Localisation.GetString("t.status.label.injured", new Dictionary<string, object>
                {
                    {"count", InjuryToString(data.injury)}
                });
            }
            else
            {
                this.statusLabel.text = Localisation.GetString("t.status.label.active");
            }
        }

        if (this.leaderLabel != null)
        {
            // The label comes from the warrior's template inside its warband template. If no
            // warband template is found, the label keeps its previous text.
            WarbandTemplateData template = WarbandTemplate.Instance.GetWarbandTemplate(data.warband);
            if (template)
            {
                WarriorTemplateData warriorData = template.GetWarriorTemplate(data.template);
                leaderLabel.text = warriorData.label;
            }
        }

        if (this.levelLabel != null)
            {
                this.levelLabel.text = "Lvl: " + data.level;
            }

        if (this.xpBar != null)
        {
            int current = data.xp;
            int max = Skills.GetXpForLevel(data.level + 1);
            int min = Skills.GetXpForLevel(data.level);

            // The bar shows progress within the current level, not total XP. For example, if
            // GetXpForLevel gave 100 for the current level and 200 for the next, 150 XP fills (150
            // - 100) / (200 - 100) = 0.5 of the bar.
            this.xpBar.fillAmount = (float)(current - min) / (float)(max - min);
        }

        if (this.xpAmount != null)
        {
            this.xpAmount.text = data.xp.ToString();
        }
    }

    public void Refresh(CharacterData data)
    {
        SetupLabels(data);
    }

    /// <summary>
    /// Called only with injury above zero: 1 gives "1 battle" and 3 gives "3 battles".
    /// </summary>
    private string InjuryToString(int injury)
    {
        string str = injury.ToString();
        return str + (injury > 1 ? " battles" : " battle");
    }
}
