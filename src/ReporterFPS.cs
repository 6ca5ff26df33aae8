/*
 * Hides the FPS button while the reporter shows, and brings it back one fixed update after the
 * reporter hides.
 */
using UnityEngine;
using System.Collections;

public class ReporterFPS : MonoBehaviour {

    public void OnShowReporter() {
        HUDFPS.SetButtonActive (false);
    }

    public void OnHideReporter() {
        StartCoroutine (ShowButton (true));
    }

    IEnumerator ShowButton (bool value) {
        yield return new WaitForFixedUpdate ();
        HUDFPS.SetButtonActive (value);
    }

}
