/*
 * Shows each logo in turn: it fades in, holds for its display length, then fades out with a pause
 * after it. When all logos are done, it loads the "assetloader" scene.
 */
using UnityEngine;
using System.Collections;

public class LogoDisplay : MonoBehaviour
{
    public GameObject[] logos;
    /// <summary>
    /// Read by index alongside logos, so it needs at least as many entries as logos has.
    /// </summary>
    public int[] displayLengths;
    public float inbetweenLength = 1.0f;

    IEnumerator Start()
    {
        EventManager.Trigger("PlayMenu");

        for (int i = 0; i < logos.Length; i++)
        {
            yield return DisplayLogo(logos[i], displayLengths[i]);
        }

        LevelManager.Load("assetloader");
    }

    IEnumerator DisplayLogo(GameObject logo, float displayLength)
    {
        FadeAnim fade = logo.GetComponent<FadeAnim>();
        fade.Show();
        // Example: an inDuration of 0.5 and a display length of 3 keep the logo up for 3.5 s
        // before it starts to fade out.
        yield return new WaitForSeconds(fade.inDuration + displayLength);

        fade.Hide();
        yield return new WaitForSeconds(fade.outDuration + inbetweenLength);
    }
}
