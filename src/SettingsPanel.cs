/*
 * Loads saved audio volumes and camera speeds from PlayerPrefs into the sliders at Awake, using
 * fixed defaults. Each slider callback applies its value to the mixer or the camera script, shows
 * it to two decimals (for example "-20.00"), saves it and records it in settingsChanged. Close
 * hides the panel and sends one metrics event per recorded setting with its latest value.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System.Collections.Generic;

public class SettingsPanel : MonoBehaviour
{
    public AudioMixer mixer;
    public Slider musicVolSlider;
    public Text musicVolValue;
    public Slider sfxVolSlider;
    public Text sfxVolValue;
    public Slider dragSlider;
    public Text dragValue;
    public Slider rotateSlider;
    public Text rotateValue;
    public Slider zoomSlider;
    public Text zoomValue;
    CameraScript cameraScript;

    public GameObject closeButton;

    /// <summary>
    /// Keyed by the PlayerPrefs name and holds only the last value, so many slider moves produce
    /// one event per setting.
    /// </summary>
    Dictionary<string, float> settingsChanged;

    void Awake ()
    {
        settingsChanged = new Dictionary<string, float>();
        musicVolSlider.value = PlayerPrefs.GetFloat("musicVol", -20f);
        musicVolValue.text = string.Format("{0:F2}", musicVolSlider.value);
        sfxVolSlider.value = PlayerPrefs.GetFloat("sfxVol", -5f);
        sfxVolValue.text = string.Format("{0:F2}", sfxVolSlider.value);

        dragSlider.value = PlayerPrefs.GetFloat("cameraDragSpeed", 0.025f);
        dragValue.text = string.Format("{0:F2}", dragSlider.value);
        rotateSlider.value = PlayerPrefs.GetFloat("cameraRotateSpeed", 0.5f);
        rotateValue.text = string.Format("{0:F2}", rotateSlider.value);
        zoomSlider.value = PlayerPrefs.GetFloat("cameraZoomSpeed", 0.125f);
        zoomValue.text = string.Format("{0:F2}", zoomSlider.value);

        // May be null when the main camera lacks CameraScript; the speed handlers check it before
        // writing.
        cameraScript = Camera.main.GetComponent<CameraScript>();
        
        closeButton.SetActive(false);
    }

    void RecordSetting(string name, float value)
    {
        if (settingsChanged.ContainsKey(name))
        {
            settingsChanged[name] = value;
        }
        else
        {
            settingsChanged.Add(name, value);
        }
    }

    public void UploadSettings()
    {
        string action = "options";
        // Each event is named "options", with "action" set to the setting's name and "option" to
        // its value as a string.
        foreach (string option in settingsChanged.Keys)
        {
            float value = settingsChanged[option];
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms.Add("action", option);
            parms.Add("option", value.ToString());
            Metrics.CustomEvent(action, parms);
        }
    }

    public void MusicVolChanged(float value)
    {
        // The exposed mixer parameter names match the PlayerPrefs keys.
        mixer.SetFloat("musicVol", value);
        musicVolValue.text = string.Format("{0:F2}", value);
        PlayerPrefs.SetFloat("musicVol", value);
        RecordSetting("musicVol", value);
    }

    public void SfxVolChanged(float value)
    {
        mixer.SetFloat("sfxVol", value);
        sfxVolValue.text = string.Format("{0:F2}", value);
        PlayerPrefs.SetFloat("sfxVol", value);
        RecordSetting("sfxVol", value);
    }

    public void DragChanged(float value)
    {
        if (cameraScript)
        {
            cameraScript.dragSpeed = value;
        }
        dragValue.text = string.Format("{0:F2}", value);
        PlayerPrefs.SetFloat("cameraDragSpeed", value);
        RecordSetting("cameraDragSpeed", value);
    }

    public void RotateChanged(float value)
    {
        if (cameraScript)
        {
            cameraScript.rotateSpeed = value;
        }
        rotateValue.text = string.Format("{0:F2}", value);
        PlayerPrefs.SetFloat("cameraRotateSpeed", value);
        RecordSetting("cameraRotateSpeed", value);
    }

    public void ZoomChanged(float value)
    {
        if (cameraScript)
        {
            cameraScript.zoomSpeed = value;
        }
        zoomValue.text = string.Format("{0:F2}", value);
        PlayerPrefs.SetFloat("cameraZoomSpeed", value);
        RecordSetting("cameraZoomSpeed", value);
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        // settingsChanged is never cleared, so each Close sends every setting changed since Awake.
        UploadSettings();
    }
}
