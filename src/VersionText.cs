/*
 * Fills the Text with v and the version, adding the Android or iOS build number after a dot on
 * those platforms, and _ plus the channel unless it is prod. E.g. 1.2, Android build 7, channel
 * beta gives v1.2.7_beta.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionText : MonoBehaviour {

	private Text textComponent;

	void Awake () {
		textComponent = GetComponent<Text>();
	}

	void Start () {
		if (textComponent) {
			textComponent.text = "v" + VersionText.GetVersionString();
			if (CurrentBundleVersion.channel != "prod") {
				textComponent.text += "_" + CurrentBundleVersion.channel;
			}
		}
	}
	
	public static string GetVersionString() {
		string versionString = CurrentBundleVersion.version;
		
		if (Application.platform == RuntimePlatform.Android) {
			versionString += "." + CurrentBundleVersion.androidBuild;
		} else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			versionString += "." + CurrentBundleVersion.iOSBuild;
		}
		
		return versionString;
	}
}
