/*
 * Lists a character's current-game injuries, permanent injuries and mental states as text rows,
 * and offers healing and dismissal. Init or Refresh stores the character and calls Setup. Setup
 * destroys the previous rows, rebuilds them from the character's data and re-arms the heal button
 * with Heal as its callback. A successful heal rebuilds the panel, refreshes the owning
 * WarriorPanel and redisplays fate, so the list matches the character's state after healing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;

public class InjuryPanel : MonoBehaviour
{
    public Button dismissButton;
    public Button healButton;
    public GameObject itemPrefab;
    WarriorPanel parent;
    public GameObject injuryGroup;
    public GameObject mentalGroup;
    public Scrollbar scroll;
    public ResourcePanel resourcePanel;

    public AudioSource purchaseSound;
    public GameObject healPrefab;

    /// <summary>
    /// Every row spawned by Setup, mental-state rows included, is tracked here so ClearLists can
    /// destroy it before the next rebuild.
    /// </summary>
    List<GameObject> injuries = new List<GameObject>();
    List<GameObject> mentalStates = new List<GameObject>();

    CharacterData character;

    public void Init(WarriorPanel parent, CharacterData data)
    {
        this.parent = parent;
        character = data;

        // check char count    
        WarbandData warband = GameController.GetActiveWarband();
        // Dismissal is allowed only while the active warband has more than one character; Refresh
        // does not recheck this.
        dismissButton.interactable = warband.GetCharacterCount() > 1;

        Setup();
        
    }

    public void Refresh(CharacterData data)
    {
        character = data;
        Setup();
    }

    void ClearLists()
    {
        for (int i = 0; i < injuries.Count; i++)
        {
            Destroy(injuries[i]);
        }

        for (int i = 0; i < mentalStates.Count; i++)
        {
            Destroy(mentalStates[i]);
        }

        injuries.Clear();
        mentalStates.Clear();
    }

    void Setup()
    {
        // Old rows are destroyed first, otherwise each Refresh or heal would append a duplicate
        // set.
        ClearLists();

        StringBuilder builder = new StringBuilder();

        if(character.injury > 0 || character.HasPermanentInjury() || character.mentalHistory.Count > 0)
        {
            // A current-game injury count picks the plural string when above 1 and passes the
            // count in, e.g. injury 2 uses t.injury.outmulti with count 2.
            if(character.injury > 0)
            {
                // character is injured this game
                injuries.Add(AddText(injuryGroup, Localisation.GetString(
                    (character.injury > 1 ? "t.injury.outmulti" : "t.injury.outsingle"), new Dictionary<string, object>{
                        {"count", character.injury}
                })));
                
            }

            // Permanent injuries are the stat history entries of type Injury, and each one becomes
            // one row.
            List<StatHistoryData> permInjuries = character.stats.history.FindAll(x => x.type == StatHistoryType.Injury);
            for (int i = 0; i < permInjuries.Count; i++)
            {
                // The shared builder is emptied per entry so a row never carries text from the
                // previous one.
                builder.Remove(0, builder.Length);

                // The last character of data is dropped to form the name key, so data of n
                // characters uses its first n-1; empty data would give Substring a length of -1,
                // which throws.
                string id = permInjuries[i].data.Substring(0, permInjuries[i].data.Length-1);

                // AppendLine puts the name and colon on a line of their own, above the amount and
                // the localised stat label.
                builder.AppendLine(Localisation.GetString("t.injury.name." + id) + ":");
                builder.Append(permInjuries[i].amount);
                builder.Append(" ");
                builder.Append(Localisation.GetString("t.stat.label." + StatLine.GetStringFromStat((Characteristic)permInjuries[i].stat)));

                injuries.Add(AddText(injuryGroup, builder.ToString()));
            }

            // Mental states use the same two-line layout and go into the injury group and list, so
            // ClearLists removes them too.
            for(int i = 0; i < character.mentalHistory.Count; i++)
            {
                builder.Remove(0, builder.Length);

                builder.AppendLine(GetMentalLabel(character.mentalHistory[i]) + ":");
                builder.Append(GetMentalDescription(character.mentalHistory[i]));

                injuries.Add(AddText(injuryGroup, builder.ToString()));
            }

            // The fate-heal hint is requested only when the character has something to heal.
            HintManager.ShowHint("spendfateheal");
        }
        else
        {
            injuries.Add(AddText(injuryGroup, Localisation.GetString("t.loadout.label.none")));
        }

        // The heal button is shown under the same three conditions that produce entries above.
        healButton.gameObject.SetActive(character.HasPermanentInjury() || character.mentalHistory.Count > 0 || character.injury > 0);
        // Re-initialised on each Setup so the button targets the current character and reports
        // back through Heal.
        healButton.GetComponent<HealButton>().Init(HealType.HEAL, character, Heal);

        resourcePanel.Reset();
        resourcePanel.DisplayFate(PlayerData.GetFate());

        // Reset to 1 so the rebuilt list starts at that end of the scrollbar.
        scroll.value = 1;
    }

    /// <summary>
    /// Callback from HealButton; nothing happens when success is false.
    /// </summary>
    void Heal(bool success)
    {
        if (success)
        {
            purchaseSound.Play();
            // The heal effect is parented to the warrior's current avatar, keeping its local
            // transform.
            Instantiate(healPrefab, parent.CurrentAvatar.transform, false);

            Setup();
            parent.Refresh();
            resourcePanel.DisplayFate(PlayerData.GetFate());
        }
    }

    /// <summary>
    /// Maps a mental state to its display name; Hatred uses a recover-name key, and any unlisted
    /// state gives an empty string.
    /// </summary>
    string GetMentalLabel(MentalState state)
    {
      

        switch (state)
        {
            case MentalState.Fear:
                return Localisation.GetString("t.injury.name.15");
            case MentalState.FearImmune:
               return Localisation.GetString("t.injury.name.14");
            case MentalState.Frenzy:
                return Localisation.GetString("t.injury.name.13");
            case MentalState.Hatred:
                return Localisation.GetString("t.recover.name.1"); 
            case MentalState.Stupid:
                return Localisation.GetString("t.injury.name.0");
        }

        return string.Empty;
    }

    /// <summary>
    /// Hatred and any unlisted state have no case here and give an empty description, leaving only
    /// the label line.
    /// </summary>
    string GetMentalDescription(MentalState state)
    {
        switch (state)
        {
            case MentalState.Fear:
                return Localisation.GetString("t.mental.desc.fear");
            case MentalState.FearImmune:
                return Localisation.GetString("t.mental.desc.fearimmune");
            case MentalState.Frenzy:
                return Localisation.GetString("t.mental.desc.frenzy");
            case MentalState.Stupid:
                return Localisation.GetString("t.mental.desc.stupid");
        }

        return string.Empty;
    }

    /// <summary>
    /// Spawns an active copy of itemPrefab under the given group, keeping its local layout; the
    /// text is set only when the copy has a Text component.
    /// </summary>
    GameObject AddText(GameObject parent, string text)
    {
        GameObject line = Instantiate(itemPrefab);
        line.SetActive(true);
        line.transform.SetParent(parent.transform, false);

        Text label = line.GetComponent<Text>();
        if (label)
        {
            label.text = text;
        }

        return line;
    }

    /// <summary>
    /// Delegates dismissal to the owning WarriorPanel stored by Init.
    /// </summary>
    public void FireWarrior()
    {
        parent.FireWarrior();
    }
}
