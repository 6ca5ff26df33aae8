/*
 * Shows a tutorial instruction box built from the "Instruction" resource prefab, with text from a
 * localisation key and optional parameters. An optional one-shot callback fires when the text is
 * clicked, or when it is dismissed through Recall. The outer object fades through its own
 * FadeAnim. The inner textPanel has a separate CanvasGroup and FadeAnim, and its alpha decides
 * whether Recall shows or hides the panel. Awake caches the outer components, so Show needs the
 * object to be instantiated first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class InstructionText : MonoBehaviour
{
    public GameObject textPanel;
    public LocalisedText instructionText;
    public bool hideOnClick = true;

    private CanvasGroup canvasGroup;
    private FadeAnim fadeAnim;
    private UnityAction action;

    /// <summary>
    /// Every call creates a new instance, so several can exist at once. Remove and HideAll
    /// therefore act on all instances they find.
    /// </summary>
    public static InstructionText ShowInstruction(string key, Dictionary<string, object> parameters = null, UnityAction callback = null)
    {
        GameObject obj = Instantiate((GameObject)Resources.Load("Instruction"));
        InstructionText inst = obj.GetComponent<InstructionText>();
        inst.Show(key, parameters, callback);
        return inst;
    }

    /// <summary>
    /// Destroys every instance immediately, with no fade and without firing callbacks.
    /// </summary>
    public static void Remove()
    {
        InstructionText[] texts = FindObjectsOfType<InstructionText>();
        for (int i = 0; i < texts.Length; i++)
        {
            Destroy(texts[i].gameObject);
        }
    }

    /// <summary>
    /// Unlike Remove, this goes through OnTextClick for each instance. Pending callbacks fire, and
    /// one metrics event is sent per instance.
    /// </summary>
    public static void HideAll()
    {
        InstructionText[] texts = FindObjectsOfType<InstructionText>();
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].OnTextClick();
        }
    }

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        fadeAnim = GetComponent<FadeAnim>();
    }

    public void SetAlpha(float value)
    {
        canvasGroup.alpha = value;
    }

    public void Show(string key, Dictionary<string, object> parameters = null, UnityAction callback = null)
    {
        // Setup the callback.
        action = callback;

        // Show the panel right away.
        fadeAnim.Show();

        // Set the localised text.
        instructionText.SetParameters(parameters);
        // The Tag setter refreshes the text at once, so the parameters must be set before it to be
        // included.
        instructionText.Tag = key;

        // Show the text panel.
        ShowTextPanel();
    }

    void ShowTextPanel()
    {
        // Fade in the text panel if not already faded in.
        CanvasGroup group = textPanel.GetComponent<CanvasGroup>();
        // Only a fully hidden panel (alpha 0) is faded in. A panel in the middle of a fade is left
        // as it is.
        if (group.alpha <= 0)
        {
            FadeAnim anim = textPanel.GetComponent<FadeAnim>();
            anim.Show();
        }
    }

    void HideTextPanel()
    {
        // Fade out the text panel if not already faded out.
        CanvasGroup group = textPanel.GetComponent<CanvasGroup>();
        // Only a fully shown panel (alpha 1) is faded out, so a panel still fading in ignores this
        // call.
        if (group.alpha >= 1)
        {
            FadeAnim anim = textPanel.GetComponent<FadeAnim>();
            anim.Hide();
        }
    }

    public void Hide()
    {
        fadeAnim.Hide();
    }

    public void OnTextClick()
    {
        // Fire the callback if set.
        if (action != null)
        {
            action();
            // The callback is cleared after it runs, so a second click, a Recall or HideAll cannot
            // fire it again.
            action = null;
        }

        // Metrics
        string eventName = "uiInteraction";
        Dictionary<string, object> eventValue = new Dictionary<string, object>();
        eventValue.Add("UIAction", "Clicked");
        eventValue.Add("UILocation", "Tutorial");
        eventValue.Add("UIName", "Hide");
        eventValue.Add("UIType", "TextBox");
        Metrics.CustomEvent(eventName, eventValue);

        // With hideOnClick false, a click still fires the callback and sends metrics, but the
        // panel stays visible.
        if (hideOnClick)
        {
            HideTextPanel();
        }
    }

    public void Recall()
    {
        // Show or hide the text panel.
        CanvasGroup group = textPanel.GetComponent<CanvasGroup>();
        // This works as a toggle. A hidden panel is shown without firing the callback. Otherwise
        // the callback fires and the panel is faded out, although HideTextPanel acts only once
        // alpha has reached 1.
        if (group.alpha <= 0)
        {
            // Metrics
            string eventName = "uiInteraction";
            Dictionary<string, object> eventValue = new Dictionary<string, object>();
            eventValue.Add("UIAction", "Clicked");
            eventValue.Add("UILocation", "Tutorial");
            eventValue.Add("UIName", "Show");
            eventValue.Add("UIType", "HintButton");
            Metrics.CustomEvent(eventName, eventValue);

            ShowTextPanel();
        }
        else
        {
            // Fire the callback if set.
            if (action != null)
            {
                action();
                action = null;
            }

            // Metrics
            string eventName = "uiInteraction";
            Dictionary<string, object> eventValue = new Dictionary<string, object>();
            eventValue.Add("UIAction", "Clicked");
            eventValue.Add("UILocation", "Tutorial");
            eventValue.Add("UIName", "Hide");
            eventValue.Add("UIType", "HintButton");
            Metrics.CustomEvent(eventName, eventValue);

            HideTextPanel();
        }
    }
}
