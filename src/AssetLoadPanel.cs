// System Namespaces
using System.Collections;

// Unity Namespaces
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Waits for the loader instance to exist, downloads bundles, then loads the "init" scene; on
/// failure it offers Retry or Quit.
/// </summary>
public class AssetLoadPanel : MonoBehaviour
{
	public Text bundleCountLabel;
	public Image loadingImage;
	public GameObject loaderPrefab;

	IEnumerator Start()
	{
		yield return DownloadRoutine();
	}

	IEnumerator DownloadBundles()
	{
		yield return Loader.Instance.StartDownload(bundleCountLabel);
		if (Loader.Instance.GetError())
		{
			DialogBox.ShowDialog("Download Error", Loader.Instance.GetErrorMessage(), DialogType.OkCancel, result => Retry(), "Retry", "Quit");
			yield break;
		}

		// Wait a sec, let the stack of displays etc unwind
		yield return null;

		// The loader is destroyed only after a successful download; on error it stays alive until
		// Retry replaces it.
		Loader.Destroy();

        Metrics.Progress("assetBundleLoaded");

        SceneManager.LoadScene("init");
	}

	void Retry()
	{
		// Stops the previous download routine so two downloads never run against the fresh loader
		// at once.
		StopAllCoroutines();

		Loader.Destroy();
		AssetBundles.AssetBundleManager.Reset();
		// A new loader prefab is spawned; DownloadRoutine polls until its Instance is set before
		// downloading again.
		Instantiate(loaderPrefab);

		StartCoroutine(DownloadRoutine());
	}

	IEnumerator DownloadRoutine()
	{
		while (Loader.Instance == null)
		{
			yield return null;
		}

		yield return DownloadBundles();
	}

	void SetBundleInfoText(string text)
	{
		if (bundleCountLabel != null)
			bundleCountLabel.text = text;
	}

	void Update()
	{
		if (loadingImage != null && Loader.Instance != null)
		{
			loadingImage.fillAmount = Loader.Instance.Progress;
		}
	}
}
