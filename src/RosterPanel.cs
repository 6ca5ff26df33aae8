/*
 * Builds the roster screen over a 3D diorama. It fades in and plays the tutorial intro when a fade
 * canvas exists, places the camera, loads the save if no warband is active, binds each living
 * warrior in order to a scene avatar, then loads the avatar models one at a time. After that it
 * shows hints and, when the skill flag is set, limits selection to one warrior. An avatar click
 * goes through SelectedCharacter, which does nothing while the blocker is active, and opens the
 * equip screen after the frame ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class RosterPanel : MenuPanel
{
    /// <summary>
    /// One-shot flag: DisplayHints shows the promotion hint and resets it to false.
    /// </summary>
    public static bool promoted = false;
    public Transform cameraTarget;
    public SummaryDisplay[] summaries;
    public Vector3 cameraOffset;
    public GameObject backButton;
    public CharacterDialog npcDialog;
    /// <summary>
    /// While active, avatar clicks are ignored. It is set during the tutorial intro and cleared by
    /// the dialog's callback.
    /// </summary>
    public GameObject blocker;

    List<Avatar> avatars;
    WarbandData warband;
    DioramaCamera dioramaCamera;

    public override void Init()
    {
        base.Init();

        blocker.SetActive(false);

        // When a FadeCanvas-tagged object exists, it fades from 1 to 0 over outDuration.
        // StartTutorial waits that same duration before destroying it.
        GameObject fadeCanvas = GameObject.FindGameObjectWithTag("FadeCanvas");
        if (fadeCanvas != null)
        {
            FadeAnim anim = fadeCanvas.GetComponent<FadeAnim>();
            anim.FadeCanvas(1f, 0f, anim.outDuration);
            StartCoroutine(StartTutorial(fadeCanvas, anim.outDuration));
        }

        GameObject camera = GameObject.FindWithTag("DioramaCamera");
        if (camera)
        {
            dioramaCamera = camera.GetComponent<DioramaCamera>();
            dioramaCamera.SetPositionRotation(cameraTarget.position, cameraTarget.localRotation);
        }
       
        // LoadSave is called only when no warband is active yet.
        if (GameController.GetActiveWarband() == null)
        {
            GameController.Instance.LoadSave();
        }
        warband = GameController.GetActiveWarband();

        avatars = DioramaCamera.FindAvatars();
        // Every avatar is reset, given the selection callback and has dragging disabled; avatars
        // past the living count stay cleared.
        for (int i = 0; i < avatars.Count; i++)
        {
            avatars[i].selectedAction = SelectedCharacter;
            avatars[i].AllowDrag = false;
            avatars[i].Clear();
        }
        // Dead warriors are skipped, so avatarIndex counts only the living; the scene needs at least
        // as many avatars as living warriors.
        int avatarIndex = 0;
        for(int i = 0; i < warband.characters.Count; i++)
        {
            CharacterData c = warband.characters[i];

            if (!c.dead)
            {
                avatars[avatarIndex].Init(warband.characters[i]);
                if (warband.characters[i].injury > 0)
                {
                    avatars[avatarIndex].state = AvatarState.Injured;
                }
                else
                {
                    avatars[avatarIndex].state = AvatarState.Normal;
                }
                avatarIndex++;
            }
        }
        // Models load after Init returns, one per avatar, each waiting for the previous one.
        StartCoroutine(LoadAvatars());

        for (int i = 0; i < summaries.Length; i++)
        {
            summaries[i].Init();
        }
        StartSkillTutorial();
        DisplayHints();
    }

    void DisplayHints()
    {
        // Each hint is shown at most once per Init, decided by the first living warrior that
        // matches.
        CharacterData injured = warband.characters.Find(x => !x.dead && x.injury > 0);
        CharacterData permanentlyInjured = warband.characters.Find(x => !x.dead && x.HasPermanentInjury());
        CharacterData withPoints = warband.characters.Find(x => !x.dead && x.points > 0);
        
        if (injured != null)
        {
            HintManager.ShowHint("injury");
        }
        if (permanentlyInjured != null)
        {
            HintManager.ShowHint("severeinjury");
        }
        if (withPoints != null)
        {
            HintManager.ShowHint("advancement");
        }
        if (promoted)
        {
            HintManager.ShowHint("promotion");
            promoted = false;
        }
    }

    IEnumerator LoadAvatars()
    {
        for (int i = 0; i < avatars.Count; i++)
        {
            yield return avatars[i].LoadModel();
        }
    }

    IEnumerator StartTutorial(GameObject fadeCanvas, float duration)
    {
        backButton.SetActive(false);
        blocker.SetActive(true);
        // Waits for the fade to finish before the NPC dialog appears.
        yield return new WaitForSeconds(duration);
        Destroy(fadeCanvas);

        npcDialog.Show(TutorialManager.GetNPCData(warband.type), Localisation.GetString("t.tutorial.npctext.roster"), 0f, 0f, delegate ()
        {
            blocker.SetActive(false);

            InstructionText.ShowInstruction("t.tutorial.text.roster", null);
            Metrics.TutorialProgress("dismissEquipAgent1");
        });
    }

    void StartSkillTutorial()
    {
        // Clears every avatar's callback, then restores it only for the avatar holding the first
        // living warrior with unspent points, so only that warrior can be picked. The instruction
        // text names that warrior.
        if (TutorialManager.GetSkillFlag())
        {
            TutorialManager.inTutorial = true;
            ClearAvatarActions();
            CharacterData data = warband.characters.Find(x => !x.dead && x.points > 0);
            for (int i = 0; i < avatars.Count; i++)
            {
                if(avatars[i].GetData() == data)
                {
                    avatars[i].selectedAction = SelectedCharacter;
                    break;
                }
            }

            InstructionText.Remove();
            string text = "t.tutorial.text.skill.b";
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("name", data.GetName());
            InstructionText.ShowInstruction(text, parms);
        }
    }

    void ClearAvatarActions()
    {
        for (int i = 0; i < avatars.Count; i++)
        {
            avatars[i].selectedAction = null;
        }
    }

    void SelectedCharacter(CharacterData data)
    {
        // Also reached from avatar clicks during the tutorial intro; the blocker check drops
        // those.
        if (!blocker.activeInHierarchy)
        {
            StartCoroutine(StartSelectCharacter(data));
        }
    }

    IEnumerator StartSelectCharacter(CharacterData data)
    {
        yield return new WaitForEndOfFrame();
        if (data != null)
        {
            // Removes every callback so further clicks cannot start a second selection, and resets
            // the camera before leaving the screen.
            ClearAvatarActions();
            dioramaCamera.ResetTransform();

            MenuSystem.SelectedCharacter = data;
            InstructionText.Remove();

            PlayerData playerData = GameController.GetPlayerData();
            // During an unfinished warband tutorial, the equip screen is reached through the
            // tutorial fade and records progress; otherwise it loads directly.
            if (playerData.tutorialStarted && !TutorialManager.Completed("warband"))
            {
                Metrics.TutorialProgress("selectWarrior");
                TutorialManager.Instance.FadeToMenuScreen("equip");
            }
            else
            {
                MenuSystem.LoadMenuScreen("equip", true);
            }
        }
    }

    public void Back()
    {
        // Leaves through the same cleanup as selection: callbacks cleared and camera reset.
        ClearAvatarActions();
        dioramaCamera.ResetTransform();
        MenuSystem.PreviousScreen();
    }
}
