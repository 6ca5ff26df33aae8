/*
 * Only on the prod channel, initializes Facebook if needed, reports app activation and survives
 * scene loads.
 */
using UnityEngine;
using Facebook.Unity;

public class FacebookIntegration : MonoBehaviour
{
	void Awake()
	{
		if(CurrentBundleVersion.channel == "prod")
		{
			if(FB.IsInitialized)
				FB.ActivateApp();
			else
				FB.Init(() => FB.ActivateApp(), null);

			DontDestroyOnLoad(gameObject);
		}
	}
}
