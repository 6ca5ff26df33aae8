/*
 * Startup component: caps frame rate at 30, initialises the menu system, then waits for
 * GameController to initialise and opens the "start" menu screen from its callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Audio;

public class Init : MonoBehaviour
{
    public AudioMixer mixer;

    private IEnumerator Start()
    {
        Application.targetFrameRate = 30;

        // Init
        MenuSystem.Instance.Init();

        Debug.Log("Quality: " + QualitySettings.names[QualitySettings.GetQualityLevel()]);

        // Start GameController
        yield return GameController.Instance.Init(OnGameControllerLoad);
    }

    private void OnGameControllerLoad(object data)
    {
        MenuSystem.LoadMenuScreen("start", true);
    }
}
