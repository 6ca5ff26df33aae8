/*
 * Shows a character's skill trees and lets the player spend points to unlock skills. Init and
 * Refresh enable one tree button for each non-empty entry in the character's trees, show the
 * points and select a tree. SelectTree loads that tree, and BuildTree rebuilds the buttons from
 * its active skills, folding each named group into one button that shows the next unfinished
 * member and a completed/total count. Picking a skill enables unlock only when the skill is
 * available and affordable. UnlockSkill applies it, deducts points, sends metrics, marks tutorial
 * progress and rebuilds the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sorts SkillData in ascending order of its order field.
/// </summary>
public class OrderComparer : IComparer<SkillData>
{
    public int Compare(SkillData a, SkillData b)
    {
        return a.order.CompareTo(b.order);
    }
}

public class SkillsPanel : MenuPanel
{
    private WarriorPanel parent;
    private CharacterData character;
    private SkillTreeData tree;
    private List<SkillData> skillList = new List<SkillData>();
    private List<Button> buttons = new List<Button>();
    public WarriorStatsPanel statsPanel;
    public GameObject skillGroup;
    public Color lockedColor;
    public Color availableColor;
    public Color unlockedColor;
    public GameObject selectPanel;
    public List<Button> selectButtons;
    public Button unlockButton;
    public RectTransform scrollContent;
    public ResourcePanel resourcePanel;
    ToggleButton selectedTreeButton;
    private SkillData selectedSkill;
    public SkillInfoPanel infoPanel;
    public Text title;
    /// <summary>
    /// Indexed by (int)SkillTreeType, so the order of these entries must follow the enum.
    /// </summary>
    List<string> treeTitleStrings = new List<string>
    {
        "t.skills.title.combat",
        "t.skills.title.shooting",
        "t.skills.title.academic",
        "t.skills.title.strength",
        "t.skills.title.speed"
    };

    private SkillTreeType selectedTree;

    void Awake()
    {
        for (int i = 0; i < selectButtons.Count; i++)
        {
            // The button at index i selects tree type i, so selectButtons must follow the
            // SkillTreeType order.
            SetSelectButton(selectButtons[i], (SkillTreeType)i);
        }
    }

    private void SetSelectButton(Button button, SkillTreeType type)
    {
        button.onClick.AddListener(delegate { SelectTree(type); });
    }

    private void OnEnable()
    {
        if (selectPanel != null)
        {
            selectPanel.SetActive(true);
        }

        if (unlockButton != null)
        {
            // Unlock stays disabled until a skill is picked in SelectSkill.
            unlockButton.interactable = false;
        }
    }

    private void OnDisable()
    {
        if (selectPanel != null)
        {
            selectPanel.SetActive(false);
        }
    }

    void Show()
    {
        if (selectPanel != null)
        {
            selectPanel.SendMessage("Show");
        }

        if (unlockButton != null)
        {
            unlockButton.interactable = false;
        }
    }

    void Hide()
    {
        if (selectPanel != null)
        {
            selectPanel.SendMessage("Hide");
        }

        if (infoPanel != null)
        {
            infoPanel.Hide();
        }
    }

    public void Init(WarriorPanel parent, CharacterData data)
    {
        this.parent = parent;
        this.character = data;

        SetAvailableSkillTrees();
        SetPointsLabel();
        SelectTree(SkillTreeType.Combat);
    }

    private void SetAvailableSkillTrees()
    {
        for (int i = 0; i < selectButtons.Count; i++)
        {
            selectButtons[i].gameObject.SetActive(false);
        }

        // An entry in character.trees enables the select button at the same index, so trees must
        // not hold more entries than selectButtons has.
        for (int i = 0; i < character.trees.Count; i++)
        {
            if (!string.IsNullOrEmpty(character.trees[i]))
            {
                selectButtons[i].gameObject.SetActive(true);
            }
        }
    }

    private void SetPointsLabel()
    {
        if (resourcePanel != null)
        {
            resourcePanel.Reset();
            resourcePanel.DisplaySkillPoints(character.points);
        }
    }
    
    void SelectTree(SkillTreeType treeType)
    {
        selectedTree = treeType;
        // The character's trees list is passed along with the type to resolve the tree.
        tree = Skills.GetSkillTree(treeType, character.trees);
        title.text = Localisation.GetString(treeTitleStrings[(int)treeType]);

        // The buttons are rebuilt before the tree button is toggled and the stats and info panels
        // are reset.
        BuildTree();

        if (selectedTreeButton != null)
        {
            selectedTreeButton.SetToggle(false);
        }

        if (selectButtons[(int)treeType] != null)
        {
            ToggleButton toggle = selectButtons[(int)treeType].GetComponent<ToggleButton>();
            toggle.SetToggle(true);
            selectedTreeButton = toggle;
        }

        if (statsPanel != null)
        {
            statsPanel.Init(character, character.items);
        }

        if (infoPanel != null)
        {
            infoPanel.Hide();
        }
    }

    private void BuildTree()
    {
        skillList.Clear();

        for (int i = 0; i < buttons.Count; i++)
        {
            Destroy(buttons[i].gameObject);
        }

        buttons.Clear();

        for (int i = 0; i < tree.skills.Count; i++)
        {
            SkillData skill = tree.skills[i];

            // Inactive skills get no button and take no part in group counts.
            if (!skill.active)
            {
                continue;
            }

            skillList.Add(skill);
        }

        // Always three columns; skillGroup must carry a SkillGrid.
        PopulateGroup(null, skillGroup, skillList, 3);
    }

    private void PopulateGroup(GameObject panel, GameObject group, List<SkillData> list, int columns)
    {
        if (list.Count > 0)
        {
            SkillGrid grid = group.GetComponent<SkillGrid>();
            grid.SetColumns(columns);

            Dictionary<string, List<SkillData>> groups = new Dictionary<string, List<SkillData>>();
            List<SkillData> items = new List<SkillData>();
            List<Vector2> skillCounts = new List<Vector2>();

            for (int i = 0; i < list.Count; i++)
            {
                SkillData skill = list[i];

                if (!string.IsNullOrEmpty(skill.group))
                {
                    if (!groups.ContainsKey(skill.group))
                    {
                        groups.Add(skill.group, new List<SkillData>());
                    }

                    groups[skill.group].Add(skill);
                }
                else
                {
                    items.Add(skill);
                    // Ungrouped skills get a zero count, so SkillButton shows no counter for them.
                    skillCounts.Add(Vector2.zero);
                }
            }

            foreach (List<SkillData> members in groups.Values)
            {
                // Members are ordered by groupIndex, so the walk below follows the group's
                // progression.
                members.Sort((SkillData a, SkillData b) => { return a.groupIndex.CompareTo(b.groupIndex); });
                // Used when every member is unlocked, so the last member shows.
                SkillData shown = members[members.Count - 1];
                int completed = 0;

                for (int i = 0; i < members.Count; i++)
                {
                    if (members[i].GetState(character) == SkillState.Unlocked)
                    {
                        completed++;
                    }

                    // The walk stops at the first member that is not unlocked, and completed
                    // counts only the unlocked members before it. States U, U, A, L show the third
                    // member at 2/4, and all U show the last at 4/4.
                    if (members[i].GetState(character) == SkillState.Available || members[i].GetState(character) == SkillState.Locked)
                    {
                        shown = members[i];
                        break;
                    }
                }

                // items and skillCounts grow in step, so index i pairs a skill with its count.
                items.Add(shown);
                skillCounts.Add(new Vector2(completed, members.Count));
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != null)
                {
                    buttons.Add(AddButton(group, items[i], skillCounts[i]));
                }
            }
        }
    }

    Button AddButton(GameObject parent, SkillData data, Vector2 skillCount)
    {
        GameObject buttonObject = Instantiate((GameObject)Resources.Load("SkillButton"));
        buttonObject.name = data.id;
        Button button = buttonObject.GetComponent<Button>();
        SkillButton skillButton = buttonObject.GetComponent<SkillButton>();

        button.onClick.AddListener(delegate { SelectSkill(button, data); });

        Text label = buttonObject.GetComponentInChildren<Text>();

        if (label != null)
        {
            label.text = data.label;
        }

        // A skill with an icon hides its text label; one without an icon hides the icon image.
        if (data.icon)
        {
            skillButton.icon.sprite = data.icon;
            skillButton.label.enabled = false;
        }
        else
        {
            skillButton.icon.enabled = false;
        }

        SkillState state = data.GetState(character);
        skillButton.Init(state, skillCount);

        SkillGrid grid = parent.GetComponent<SkillGrid>();
        // The final position comes from the skill's row and col, not list order; a col of 3 or
        // more leaves the button unplaced.
        grid.Add(button.gameObject, data.row, data.col);

        return button;
    }

    public void SelectSkill(Button button, SkillData skill)
    {
        SkillState state = skill.GetState(character);
        selectedSkill = skill;

        if (unlockButton != null)
        {
            // Needs the Available state and enough points: a cost of 2 with 2 points enables it.
            unlockButton.interactable = state == SkillState.Available && character.points >= skill.cost;
        }

        if (infoPanel != null)
        {
            infoPanel.Show(tree, skill);
        }
    }

    public void UnlockSkill()
    {
        if (selectedSkill != null)
        {
            AchievementManager.UnlockAchievement("trainer");

            Skills.UnlockSkill(character, selectedSkill);
            AchievementManager.CheckSkillAchievements(this.character, selectedSkill);
            // Points are deducted after Skills.UnlockSkill and the achievement check have run.
            character.points -= selectedSkill.cost;
            SetPointsLabel();
            parent.CurrentAvatar.Victory();

            string eventName = "advance";

            Dictionary<string, object> eventDetails = new Dictionary<string, object>
                {
                    { "levelUpName", selectedSkill.id },
                    { "userLevel", character.level },
                    { "userXP", character.xp }
                };

            Metrics.CustomEvent(eventName, eventDetails);

            // Custom tutorial code
            TutorialManager.ClearSkillFlag();
            TutorialManager.inTutorial = false;
            InstructionText.Remove();
            PlayerData data = GameController.GetPlayerData();
            data.CompleteTutorial("skill");

            // The rebuild makes states and group counts reflect the new unlock.
            BuildTree();
        }

        if (unlockButton != null)
        {
            // Disabled in every case, so another unlock needs a fresh selection.
            unlockButton.interactable = false;
        }

        if (statsPanel != null)
        {
            statsPanel.Init(character, character.items);
            statsPanel.gameObject.SetActive(true);
        }

        if (infoPanel != null)
        {
            infoPanel.Hide();
        }
    }

    public void CancelInfo()
    {
        if (infoPanel != null)
        {
            infoPanel.Hide();
        }        
    }

    public void Refresh(CharacterData data)
    {
        character = data;
        SetAvailableSkillTrees();
        SetPointsLabel();

        // If the selected tree's entry is now empty, the panel falls back to Combat.
        if (!string.IsNullOrEmpty(character.trees[(int)selectedTree]))
        {
            SelectTree(selectedTree);
        }
        else
        {
            SelectTree(SkillTreeType.Combat);
        }
    }
}
