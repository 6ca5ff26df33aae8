/*
 * Boots asset bundle loading as a persistent singleton. Start points AssetBundleManager at a
 * source per bundle and restores the saved bundle version; Initialize then fetches the remote
 * version, calling HeadRenderer.ClearCache when it changes, before initialising the manager. A
 * caller runs StartDownload, which waits for that initialisation, reads the manifest and downloads
 * every listed bundle in order, updating Progress and an optional progress Text. Failures surface
 * through GetError and GetErrorMessage rather than exceptions.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using AssetBundles;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine.SocialPlatforms.GameCenter;

[System.Serializable]
public class BundleData
{
	public int version;
}

public class Loader : MonoBehaviour
{
	public BundleLocationData bundleLocations;

	private static Loader instance;
	public static Loader Instance { get { return instance; } }

	string[] assetBundles;
	int loaded = 0;
	public float Progress
	{
		// Fraction of manifest bundles finished, e.g. 3 of 12 gives 0.25; 0 before the manifest is
		// read.
		get { return (assetBundles == null || assetBundles.Length <= 0) ? 0f : (float)loaded / (float)assetBundles.Length; }
	}

	bool noManifest = false;
	bool error = false;
	string errorMsg;
	public bool GetError(){ return error; }
	public string GetErrorMessage() { return errorMsg; }

	static BundleData bundleData;

	Text progressText;

	// Use this for initialization
	void Awake () { 
		if (CurrentBundleVersion.androidStore == 1) {
			Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/AmazonGameCircleManager"));
		}
	}

	IEnumerator Start()
	{
		// instance is set only in Initialize, so a later Loader destroys itself once the first has
		// reached that point.
		if (Instance != null)
		{
			Object.Destroy(gameObject);
			yield break;
		}
		
	
		// The manager calls back into SetBundleURL per bundle; this first call sets an initial
		// source before anything loads.
		AssetBundleManager.setUrlAction = SetBundleURL;
		SetBundleURL(string.Empty);


		Metrics.Progress("assetBundleStarted");

		LoadBundleData();

		yield return StartCoroutine(Initialize());
	}

	public static int GetBundleVersion()
	{
		if (bundleData != null)
		{
			return bundleData.version;
		}
		
		return 0;
	}

	/// <summary>
	/// A missing file, or JSON that throws ArgumentException, falls back to a new BundleData with
	/// version 0.
	/// </summary>
	public static void LoadBundleData()
	{
		string path = Application.persistentDataPath + "/bundleData.json";
		if(File.Exists(path))
		{
			using (StreamReader sr = new StreamReader(path))
			{
				string content = sr.ReadToEnd();
				try
				{
					bundleData = JsonUtility.FromJson<BundleData>(content);
				}
				catch (System.ArgumentException)
				{
				}
			}
		}
		
		if (bundleData == null)
		{
			bundleData = new BundleData();
		}
	}
	
	void SaveBundleData()
	{
		string path = Application.persistentDataPath + "/bundleData.json";
		using (StreamWriter sw = new StreamWriter(path))
		{
			string content = JsonUtility.ToJson(bundleData, true);
			sw.Write(content);
		}
	}

	IEnumerator LoadHash()
	{
		string url = AssetBundleManager.BaseDownloadingURL + "version.txt";
		WWW download = new WWW(url);
		yield return download;
		
		// On download error the stored version is kept; it is saved either way.
		if(download.error != null)
			Debug.LogWarning("downloadHashError: " + download.error);
		else
		{
			int version = bundleData.version;
			if (!int.TryParse(download.text, out version))
			{
				Debug.LogWarning("downloadHashError: could not parse version");
				version = bundleData.version;
			}

			// A changed remote version clears the head cache before the new number is stored and
			// later used as the manifest hash.
			if (bundleData.version != version)
			{
				HeadRenderer.ClearCache();
			}

			bundleData.version = version;
		}

		SaveBundleData();
	}

	public IEnumerator StartDownload(Text progressText)
	{
		this.progressText = progressText;
		// Polls each frame until the manager is initialised; noManifest, set by Initialize, aborts
		// with the connection message.
		while(!AssetBundleManager.Initialized)
		{
			if(noManifest)
			{
				Debug.LogError("could not download asset manifest for " + Utility.GetPlatformName());

				errorMsg = "We need to connect to the internet to continue.\nPlease check you are connected and try again.";
				error = true;

				yield break;
			}
			yield return null;
		}


		yield return GetAssetBundles();
		if (assetBundles != null)
		{
			foreach(string bundle in assetBundles)
			{
				yield return LoadAssetBundle(bundle);

				if (error)
				{
					errorMsg = "We need to connect to the internet to continue.\nPlease check you are connected and try again.";
					yield break;
				}

				// Counted only after a bundle succeeds; a failure stops the loop and leaves later
				// bundles unloaded.
				loaded++;
			}
		}
		else
		{
			errorMsg = "could not read asset manifest";
			error = true;
		}

		yield break;
	}

	protected void SetBundleURL(string bundleName)
	{
		if (bundleLocations.streaming.Contains(bundleName))
		{
			AssetBundleManager.SetSourceAssetBundleDirectory("/AssetBundles/");
		}
		else
		{
			// Editor runs always use the alpha channel folder; bundles listed as streaming load
			// from the local AssetBundles directory instead.
			string channel = (!Application.isEditor) ? CurrentBundleVersion.channel : "alpha";
			AssetBundleManager.SetSourceAssetBundleURL("https://static.studio.example/game/AssetBundles/" + channel + "/");	
		}
	}

	protected IEnumerator Initialize()
	{
		//init AssetBundleManager
		DontDestroyOnLoad(gameObject);
		instance = this;

		yield return LoadHash();

		AssetBundleManager.ManifestHash = bundleData.version;

		var request = AssetBundleManager.Initialize();
		if(request != null)
			yield return StartCoroutine(request);

		// A null request and one reporting an error both count as no manifest.
		noManifest = request == null || !string.IsNullOrEmpty(request.GetError());
	}

	IEnumerator GetAssetBundles()
	{
		AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(Utility.GetPlatformName(), "assetbundlemanifest", typeof(AssetBundleManifest));
		while(!operation.IsDone())
			yield return null;

		AssetBundleManifest manifest = operation.GetAsset<AssetBundleManifest>();
		if(manifest == null)
		{
			Debug.LogError("failed to load assetbundlemanifest from " + Utility.GetPlatformName() + " bundle");
			yield break;
		}

		// Left null when the manifest fails to load, which StartDownload reports as an unreadable
		// manifest.
		assetBundles = manifest.GetAllAssetBundles();
	}

	IEnumerator LoadAssetBundle(string name)
	{
		AssetBundleLoadBundleOperation operation = AssetBundleManager.DownloadAssetBundle(name);
		UpdateProgressText(name, 0);
		while(!operation.IsDone())
		{
			UpdateProgressText(name, AssetBundleManager.GetProgress(name));
			yield return null;
		}

		if(!string.IsNullOrEmpty(operation.Error))
		{
			error = true;
			yield break;
		}

		UpdateProgressText(name, 100);
	}

	void UpdateProgressText(string bundle, int progress)
	{
		if (progressText)
		{
			progressText.text = "Downloading " + bundle + " bundle " + progress + "%";
		}
	}

	/// <summary>
	/// Clears instance after destroying, so a later Loader's Start no longer destroys itself.
	/// </summary>
	public static void Destroy()
	{
		if (instance)
		{
			Loader.DestroyImmediate(instance.gameObject);
			instance = null;
		}
	}
}
