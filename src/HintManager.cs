/*
 * Persistent singleton that supplies random loading hint text and shows one-time tutorial hints
 * from hintList. ShowHint displays at most one InstructionText at a time and records the hint as
 * seen on the player. Dismiss closes the current hint so the next one can appear.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using UnityEngine.UI;

public class HintManager:MonoBehaviour {

    public HintList hintList;

    static HintManager instance;
    InstructionText instructionText;

    // Use this for initialization
    void Awake()
    {
        // The first instance survives scene loads; later copies destroy themselves.
        if(instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static string GetHintText()
    {
        if(instance)
        {
            return instance.GetHintTextInternal();
        }

        return string.Empty;
    }

    string GetHintTextInternal()
    {
        // Redraws random indices until it lands on a hint marked displayOnLoad.
        int index = RandomUtil.Range(0, hintList.hints.Count);
        while (!hintList.hints[index].displayOnLoad)
        {
            index = RandomUtil.Range(0, hintList.hints.Count);
        }
        return hintList.hints[index].text;
    }

    public static void ShowHint(string id)
    {
        if(instance)
        {
            instance.ShowHintInternal(id);
        }
    }

    void ShowHintInternal(string id)
    {
        if(TutorialManager.inTutorial)
        {
            return;
        }

        TutorialHint hint = hintList.GetHint(id);
        PlayerData player = GameController.GetPlayerData();

        // A hint shows only if it exists, a player is loaded, hints are enabled and this id is
        // unseen. While one hint is showing, others return without being marked seen, so they can
        // still appear later.
        if(hint != null && player != null && player.showHints && player.HintSeen(id) == false)
        {
            if (instructionText)
            {
                return;
            }

            GameObject infoObject = GameObject.FindGameObjectWithTag("MapInfo");
            if(infoObject)
            {
                MapInfo info = infoObject.GetComponent<MapInfo>();
                info.HideConditions();
            }

            instructionText = InstructionText.ShowInstruction(hint.text, null, Dismiss);
            // The hint is not closed by clicking; only the Dismiss callback removes it.
            instructionText.hideOnClick = false;
            player.MarkHintSeen(id);
        }
    }

    void Dismiss()
    {
        if(instructionText)
        {
            Destroy(instructionText.gameObject);
            instructionText = null;
        }
    }


}
