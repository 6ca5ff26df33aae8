/*
 * Starts the DeltaDNA SDK in built players outside the alpha channel. It reports the app's version
 * string and picks its environment key by channel.
 */
using UnityEngine;
using DeltaDNA;

public class deltaDNA : MonoBehaviour {

	public const string DEV_ENVIRONMENT_KEY  = "YOUR_DEV_ENVIRONMENT_KEY";
	public const string LIVE_ENVIRONMENT_KEY = "YOUR_LIVE_ENVIRONMENT_KEY";

	public const string COLLECT_URL = "http://collect.analytics.example/collect/api";
	public const string ENGAGE_URL  = "http://engage.analytics.example"; // no trailing slash


	// Use this for initialization
	void Start () {
		if (!Application.isEditor && CurrentBundleVersion.channel != "alpha") {
            DDNA.Instance.Settings.DebugMode = true;
            DDNA.Instance.ClientVersion = VersionText.GetVersionString();
            // The prod channel uses the live key; every other non-alpha channel uses the dev key.
            string key = CurrentBundleVersion.channel == "prod" ? LIVE_ENVIRONMENT_KEY : DEV_ENVIRONMENT_KEY; //Choose between Live or Dev representing your environment key
            DDNA.Instance.StartSDK(key, COLLECT_URL, ENGAGE_URL);
		}
	}

}
