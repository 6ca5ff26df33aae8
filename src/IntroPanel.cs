/*
 * Plays tutorial text screens in list order, with each screen's action advancing to the next. Init
 * hides all screens and, if a fade canvas exists, fades it out and waits for that duration before
 * showing the first. After the last screen it completes the intro section and loads the main menu
 * unless the tutorial continues.
 */
using UnityEngine;
using System.Collections;

public class IntroPanel : MenuPanel
{
    GameObject fade;

    // List of text screens, ordered
    public System.Collections.Generic.List<TutorialText> textItems;
    TutorialText current;
    /// <summary>
    /// Index of the next screen to show; it only grows, so each ShowText call advances by one.
    /// </summary>
    int nextText;

    public override void Init()
    {
        base.Init();

        fade = GameObject.FindGameObjectWithTag("FadeCanvas");

        for (int i = 0; i < textItems.Count; i++)
        {
            textItems[i].SetAlpha(0);
            textItems[i].action = ShowText;
        }

        if (fade != null)
        {
            FadeAnim fadeAnim = fade.GetComponent<FadeAnim>();
            fadeAnim.FadeCanvas(1, 0, fadeAnim.outDuration);
            StartCoroutine(StartIntro(fade, fadeAnim.outDuration));
        }
        else
        {
            ShowText();
        }
    }

    public void ShowText()
    {
        // turn off visible one
        if (current)
        {
            // The metric uses a 1-based position, so dismissing the first screen reports
            // dismissIntroNarrative1.
            Metrics.TutorialProgress("dismissIntroNarrative" + (textItems.IndexOf(current) + 1));
            current.Hide();
        }

        // spawn next one
        if (nextText < textItems.Count)
        {
            current = textItems[nextText];
            current.Show();
            nextText++;
        }
        else
        {
            // Last item has been shown, exit etc.
            current.Hide();

            TutorialManager.CompleteSection("intro");

            // Check for more sections
            if (!TutorialManager.Continue())
            {
                MenuSystem.LoadMenuScreen("menu", true);
            }
        }
    }

    IEnumerator StartIntro(GameObject fadeObject, float duration)
    {
        // The wait matches the fade duration, so the first text appears once the canvas has faded,
        // and the canvas is then destroyed.
        yield return new WaitForSeconds(duration);

        Destroy(fadeObject);

        ShowText();
    }
}
