using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Character is an index into warband.characters, not an identifier.
/// </summary>
public class BattleResult {

    public int character;
    public List<String> items = new List<String>();
    public bool dead;
    public List<String> injuries = new List<String>();
    public bool healed;
    public List<String> recovery = new List<String>();
    public int gold;
    public int startingXP;
    public int xp;
    public List<String> xpAwards = new List<String>();
    public bool promoted;
    /// <summary>
    /// A value above zero means the warrior sits out that many battles.
    /// </summary>
    public int missBattles = 0;
}

/** Class for controlling the behaviour of the results panel. */
public class ResultsPanel : MenuPanel {

    /** Prefab object for our message entries. */
    public Text textPrefab;

    /** Display group for all of our messages. */
    public GameObject group;

    /** Bounding zone of text display area to enable it on demand. */
    public GameObject textPanel;

    /** Scrollbar to reset to the bottom on demand. */
    public Scrollbar scrollBar;

    /** Label to display warrior name. */
    public Text nameLabel;

    /** Button to finish the conclusion, automatically advances after a while. */
    public Button continueButton;

    /** Button to spend fate to resurrect/heal warriors. */
    public Button healButton;

    /** View overlay camera centered on warrior. */
    public Vector3 cameraOffset;

    /** View overlay camer centered on fallen warriors. */
    public Vector3 deadCameraOffset;

    public Avatar avatar;
    public Transform cameraTarget;
    public Transform cameraDeadTarget;

    // Listing of all battle results for the current warband
    private static List<BattleResult> battleResults = new List<BattleResult>();

    // Reference to our active warband.
    private WarbandData warband;

    // Reference to overlay camera.
    private DioramaCamera dioramaCamera;

    /** Multi-function display for xp bar. */
    public Image xpBar;

    /** Current warrior xp. */
    public Text xpAmount;

    /** How much XP they've won in this instance. */
    public Text xpAdd;

    /** Amount of rank. */
    public Text rankLabel;

    /** Animated display for rank advances. */
    public Stamp rankStamp;

    /** Panel to coordinate resource displays. */
    public ResourcePanel resourcePanel;

    /** An audio source for our gold etc. */
    public AudioSource purchaseSound;

    /** A flame wraith to denote our healing. */
    public GameObject healEffect;

    // Tracking our display progress.
    private int currentIndex = 0;

    // List of all battle text generated.
    private List<Text> textList = new List<Text>();

    /** Clear our displays in preparation for the next battle. */
    public static void ClearMessages() {
        // This must run before a new battle. Otherwise results from earlier matches would be shown
        // again.
        battleResults.Clear();
    }

   // A list of victory and defeat messages. Index of true shows Avatar's victory animation.
    private List<bool> victoryList = new List<bool>();

    /** Initialiser for our results panel. */
    public override void Init () {

        // Make use of an in-game diorama.
        GameObject overlayCamera = GameObject.FindWithTag("DioramaCamera");
        if (overlayCamera) {

            dioramaCamera = overlayCamera.GetComponent<DioramaCamera>();

        }   // if

        // Clear our centre stage.
        List<Avatar> models = DioramaCamera.FindAvatars();
        for (int i = 0; i < models.Count; i++) {

            // Force a reload.
            models[i].Clear();

            // Don't allow clicking on the avatars in this mode.
            models[i].AllowDrag = false;

            // Remove our warriors for now.
            models[i].gameObject.SetActive(false);

        }   // for

        // Validate that we're actually playing a campaign.
        if (GameController.GetActiveWarband() == null) {

            GameController.Instance.LoadSave();

        }   // if

        // Cache for easier retrieval.
        warband = GameController.GetActiveWarband();

        // Sort battle results so that dead are first to avoid promotion penalty.
        SortBattleResults();
        // Death achievements are checked after the sort, against the full list of results.
        AchievementManager.CheckDeathAchievements(battleResults);
        AchievementManager.CheckInjuryAchievements();

        // Kick off the conclusion of the match.
        SelectAvatar();

        textPanel.SendMessage("Show");

        resourcePanel.Reset();
        resourcePanel.DisplayFate(PlayerData.GetFate());
        
    }   // Init

    // Sort battle results so that dead are first (to avoid unnatural promotion when heroes survive first).
    private void SortBattleResults() {

        // Dead results go first and the others follow in their original order. For example,
        // results [alive A, dead B, alive C] become [B, A, C].
        List<BattleResult> sorted = new List<BattleResult>();

        // Find dead and add them first.
        for (int i = 0; i < battleResults.Count; i++) {

            if (battleResults[i].dead) {
                sorted.Add(battleResults[i]);
            }

        }   // for

        // Now find the leftover.
        for (int i = 0; i < battleResults.Count; i++) {

            // Contains is linear, so this sort is quadratic. That is fine for roster-sized lists.
            if (!sorted.Contains(battleResults[i])) {
                sorted.Add(battleResults[i]);
            }

        }   // for

        // Overwrite the old list.
        battleResults = sorted;

    }   // SortBattleResults

    /** Setup the current battle result and begin the display. */
    public void SelectAvatar() {

        // Once every result has been shown, the else branch finalises the roster and leaves the
        // screen.
        if (currentIndex < battleResults.Count) {

            BattleResult result = battleResults[currentIndex];

            healEffect.SetActive(false);

            SetupResults(result);

            // The result index must still be valid in warband.characters, because dead warriors
            // are only removed after the last result.
            CharacterData data = warband.characters[result.character];

            nameLabel.text = data.GetName();

            // Setup their camera position before displaying the results.
            if (result.dead) {

                avatar.state = AvatarState.Dead;

            } else if (result.missBattles > 0) {

                avatar.state = AvatarState.Wounded;

            } else {

                avatar.state = AvatarState.Normal;

            }

            // Dead warriors are viewed from a separate target. The move has zero duration, so the
            // camera jumps straight there.
            dioramaCamera.SetPositionLookAt(avatar.state == AvatarState.Dead ? cameraDeadTarget.position : cameraTarget.position, avatar.transform.position + cameraOffset, 0f);

            // Setup the avatar and display their results in due course.
            avatar.Init(data);
            StartCoroutine(DisplayResult(result));

        } else {

            // Remove our dead from the roster now.
            bool removedDead = false;
            // The loop runs backwards so that removing characters does not shift the indices still
            // to be visited.
            for (int i = warband.characters.Count - 1; i >= 0; i--) {
                if (warband.characters[i].dead) {
                    warband.RemoveCharacter(warband.characters[i]);
                    removedDead = true;
                }   // if
            }   // for

            if (removedDead) {

                // Replacement recruits are only generated when at least one character was removed.
                HirePanel.GenerateCharacters(warband);

            }   // if

            // Save any custom state.
            GameController.Instance.Save(false);

            // The menu stack is cleared so Back cannot return to the results.
            MenuSystem.ClearMenuStack();

            // Display the warband.
            MenuSystem.LoadMenuScreen("warband", true);

        }   // if

    }   // SelectAvatar

    // Setup the results list so the text is ready to display.
    private void SetupResults(BattleResult result) {

        CharacterData data = warband.characters[result.character];
        string characterName = data.GetName();

        // Make sure the preview list is empty
        Clear();

        // Ensure the xp add box is cleared.
        xpAdd.gameObject.SetActive(false);

        // Show or hide heal button
        healButton.gameObject.SetActive(result.dead || result.missBattles > 0 || result.injuries.Count > 0);
        // Dead warriors get a resurrect and everyone else gets a heal. Heal is invoked with the
        // outcome.
        healButton.GetComponent<HealButton>().Init(result.dead ? HealType.RESURRECT : HealType.HEAL, data, Heal);

        if (healButton.gameObject.activeSelf) {
            resourcePanel.gameObject.SendMessage("Show");
        } else {
            resourcePanel.gameObject.SendMessage("Hide");
        }

        // Did they die?
        if (result.dead) {

            AddMessage(Localisation.GetString("t.results.msg.dead", new Dictionary<String, System.Object> {{"name", characterName}}));
            HintManager.ShowHint("spendfateresurrect");

        } else {

            // Preview the injuries.
            if (healButton.gameObject.activeSelf) {
                HintManager.ShowHint("spendfateheal");
            }

            if (result.healed) {

                AddMessage(Localisation.GetString("t.results.msg.healed"));

            }

            if (result.promoted) {

                AddMessage(Localisation.GetString("t.results.msg.promotion"), true);

                AchievementManager.UnlockAchievement("phoenix");

            }

            int startingXP = result.startingXP;
            int currentRank = Skills.CalculateLevel(startingXP);
            int newLevel = Skills.CalculateLevel(startingXP + result.xp);

            // Update the xp info so we are ready.
            int nextXP = Skills.GetXpForLevel(currentRank + 1);
            int lastXP = Skills.GetXpForLevel(currentRank);
            // This is the bar fraction within the current rank. For example, with the level at
            // 100, the next at 200 and xp at 150, the bar is at 0.5.
            xpBar.fillAmount = (float)(startingXP - lastXP)/(float)(nextXP - lastXP);
            xpAmount.text = startingXP.ToString();
            rankLabel.text = currentRank.ToString();

            // What did they earn this battle?
            for (int i = 0; i < result.xpAwards.Count; i++) {
                AddMessage(result.xpAwards[i]);
            }

            // A level gained this battle also triggers the victory animation.
            if (newLevel > currentRank) {
                AddMessage(Localisation.GetString("t.results.msg.levelup"), true);
            }

            // Did they get injured?
            if (result.injuries.Count > 0) {

                AddMessage(Localisation.GetString("t.results.label.injury"));

                for (int i = 0; i < result.injuries.Count; i++) {
                    AddMessage(result.injuries[i]);
                }

            }   // if

            // Check their missed battle count.
            if (result.missBattles > 1) {

                // Exactly one missed battle uses the singular message, and larger counts use the
                // plural one.
                AddMessage(Localisation.GetString("t.injury.outmulti", new Dictionary<String, System.Object> {
                    {"count", result.missBattles}
                }));

            } else if (result.missBattles > 0) {

                AddMessage(Localisation.GetString("t.injury.outsingle"));

            }   // if

            // Have we recovered from any injuries?
            if (result.recovery.Count > 0) {

                for (int i = 0; i < result.recovery.Count; i++) {
                    AddMessage(result.recovery[i]);
                }

            }   // if

            // Did we find any gold?
            if (result.gold > 0) {

                AddMessage(Localisation.GetString("t.battle.msg.collect.gold", new Dictionary<String, System.Object> {
                    {"gold", result.gold}
                }));

            }

            // Did we find any items?
            if (result.items.Count > 0) {

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Localisation.GetString("t.results.label.items"));

                for (int i = 0; i < result.items.Count; i++) {
                    // Item ids are turned into localised names through the "t.item.name." key
                    // prefix.
                    sb.AppendLine(Localisation.GetString("t.item.name." + result.items[i]));
                }

                AddMessage(sb.ToString());

            }

        }   // else

    }   // SetupResults

    // Robust handler to remove all existing messages from our display.
    private void Clear() {

        // Remove all of our displayed content.
        for (int i = 0; i < textList.Count; i++) {

            // The parallel victory flags are reset along with the text list, so the indices stay
            // aligned.
            Destroy(textList[i].gameObject);

        }   // for

        // Reset our list.
        textList.Clear();

        victoryList.Clear();

    }   // Clear


    // Add a new message to our warband log.
    private void AddMessage(string message, bool showVictory = false) {

        // Create a new text object.
        var go = Instantiate(textPrefab.gameObject);

        // Attach it to our panel.
        go.transform.SetParent(group.transform, false);

        // Tweak some appearance settings.
        var txt = go.GetComponent<Text>();
        txt.text = message;

        // Messages start hidden and are revealed one at a time by DisplayResult.
        go.SetActive(false);

        // Add it to our list.
        textList.Add(txt);

        // Each message has exactly one entry here, at the same index as in textList.
        victoryList.Add(showVictory);

    }   // AddMessage

    /** Allow the user to continue. */
    public void Skip() {

        // Halt.
        StopAllCoroutines();

        // Clear the dead to refresh roster.
        ResolveDeadCharacter(battleResults[currentIndex]);

        // The dead are resolved before moving on, so a leader promotion can flag a later result.
        currentIndex++;
        SelectAvatar();

    }   // Skip

    private IEnumerator IncreaseXP(BattleResult result) {

        int currentXP = result.startingXP;
        int endXP = currentXP + result.xp;

        int currentLevel = Skills.CalculateLevel(currentXP);
        int newLevel = Skills.CalculateLevel(endXP);
        // This is the number of whole rank-ups to animate before the partial fill.
        int levels = newLevel - currentLevel;

        int nextXP = 0;
        int lastXP = 0;
        float start = 0;
        float end = 0;

        // General display info.
        if (result.xp > 0) {

            xpAdd.gameObject.SetActive(true);
            xpAdd.text = "+" + result.xp;

        } else {

            // Don't bother animating.
            yield break;

        }   // else

        // Iterate through any levels.
        for (int lvl = 0; lvl < levels; lvl++) {

            // Calculate points that were earned in that level.
            nextXP = Skills.GetXpForLevel(currentLevel + 1);
            lastXP = Skills.GetXpForLevel(currentLevel);
            // The fill starts partway through the first rank and climbs to full for each level
            // crossed.
            start = (float)(currentXP - lastXP) / (nextXP - lastXP);
            end = 1f;

            // Animate the xp ticking upwards.
            float time = 0f;
            while (time < 1.0f) {

                float delta = Mathf.Lerp(start, end, time);

                // Rather than tweening, use interpolation for the xp so we can be sure of
                // the number sequence.
                int inc = (int)Mathf.Lerp(currentXP, nextXP, time);

                // Update displays
                xpAmount.text = inc.ToString();
                xpBar.fillAmount = delta;

                yield return null;

                // Dividing by two makes each rank's fill take about two seconds.
                time += (Time.deltaTime/2f);
            }   // while

            // Make sure we've fully filled the bar for this rank.
            xpBar.fillAmount = end;
            xpAmount.text = nextXP.ToString();

            currentLevel++;
            currentXP = nextXP;

            // Display and animate the level stamp.
            rankStamp.gameObject.SetActive(true);
            StartCoroutine(rankStamp.Animate());

            // This pause lets the stamp appear before the rank number changes.
            yield return new WaitForSeconds(0.325f);

            rankLabel.text = currentLevel.ToString();

        }   // for

        // Now we have any partial remainders for our latest level.
        nextXP = Skills.GetXpForLevel(currentLevel + 1);
        lastXP = Skills.GetXpForLevel(currentLevel);
        start = (float)(currentXP - lastXP) / (nextXP - lastXP);
        // The final fill stops at the fraction for the end xp within the rank reached.
        end = (float)(endXP - lastXP) / (nextXP - lastXP);

        float timeleft = 0f;
        while (timeleft < 1.0f) {
            float delta = Mathf.Lerp(start, end, timeleft);
            int inc = (int)Mathf.Lerp(currentXP, endXP, timeleft);

            xpAmount.text = inc.ToString();
            xpBar.fillAmount = delta;

            yield return null;
            // The remainder fill takes about one second.
            timeleft += Time.deltaTime/1f;
        }   // while

        xpBar.fillAmount = end;
        xpAmount.text = endXP.ToString();

    }   // IncreaseXP

    // Loop through our message list to sequence the display.
    IEnumerator DisplayResult(BattleResult result) {

        // Prevent the user from skipping before the animations are complete.
        continueButton.interactable = false;
        // Both buttons stay locked until the model has loaded, which prevents skipping or healing
        // mid-load.
        healButton.interactable = false;

        // Load the model in first, showing a few messages sometimes makes it feel like we're blocking.
        yield return avatar.LoadModel();

        // Wait for the model to be ready then let them respond.
        continueButton.interactable = true;
        healButton.interactable = true;

        // Kick off the xp display too.
        StartCoroutine(IncreaseXP(result));

        // Run through our messages, one at a time with a short pause.
        for (int i = 0; i < textList.Count; i++) {

            if (i > 0) {

                // Each message after the first waits one second.
                yield return new WaitForSeconds(1.0f);

            }   // if

            textList[i].gameObject.SetActive(true);

            // Check if this is a victory.
            if (victoryList[i]) {
                avatar.Victory();
            }

            // Allow time for the display to jump in!
            yield return new WaitForSeconds(0.1f);

            // The view is scrolled back once the new text has had a moment to lay out.
            scrollBar.value = 0f;

        }   // for
    }   // DisplayResult

    private void ResolveDeadCharacter(BattleResult result) {

        if (result.dead) {

            CharacterData character = warband.characters[result.character];
            if (character != null) {

                // They remain in the roster until after a match if they are dead.
                character.dead = true;

                // Special handling if Captain died.
                if (character.leader) {

                    CharacterData next = InjuryResolver.GetNextLeader(warband);
                    if (next != null) {

                        // The roster is told that a leader was promoted.
                        RosterPanel.promoted = true;

                        InjuryResolver.PromoteCharacter(next);

                        // Flag up that they were promoted.
                        int index = warband.characters.IndexOf(next);
                        // This may create a new result for the promoted warrior, and that result
                        // is appended after the current ones.
                        BattleResult promoted = GetBattleResult(index);
                        promoted.promoted = true;

                    }   // if

                }   // if

            }   // if

        }   // if

    }   // ResolveDeadCharacter

    /** Spend some fate to heal a warrior. */
    public void Heal(bool success) {

        if (success) {

            purchaseSound.Play();

            // The result currently on display is changed in place so the redraw shows the warrior
            // healed.
            BattleResult result = battleResults[currentIndex];

            result.dead = false;
            result.injuries.Clear();
            result.missBattles = 0;
            result.healed = true;
            
            // The same result is redrawn instead of advancing, which restarts its display.
            StopAllCoroutines();
            SelectAvatar();

            healEffect.SetActive(true);

            // Update the resource display so they see the fate going.
            resourcePanel.Reset();
            // The fate counter counts down from the previous value to the new total.
            resourcePanel.DisplayFate(PlayerData.GetFate());

        }   // if

    }   // Heal

    /** Convenience function to create new battle results. */
    public static BattleResult CreateBattleResult(int index) {

        BattleResult result = new BattleResult();
        result.character = index;

        // Results are only appended and never removed until ClearMessages runs, so calling this
        // twice for one index duplicates the result.
        battleResults.Add(result);

        return result;

    }   // CreateBattleResult

    /** Convenience function to find or create battle result as required. */
    public static BattleResult GetBattleResult(int index) {

        // Find returns the first match, so a duplicate index resolves to the earliest result.
        BattleResult result = battleResults.Find(x => x.character == index);
        if (result == null) {

            result = CreateBattleResult(index);

        }   // if

        // Return the updated instance.
        return result;

    }   // GetBattleResult

}   // ResultsPanel
