using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The asset-loader boot: Loader and AssetLoadPanel download the bundles and open the init scene, or
/// offer Retry when a bundle can't be had.
/// </summary>
public class LoaderTests
{
    [Fact]
    public void LocalBundlesLoadAndOpenTheInitScene() => Sandbox.Run(typeof(LoaderTests), nameof(LoadBody));

    public static void LoadBody()
    {
        Game.WatchLog();
        new GameObject("Loader").AddComponent<Loader>();
        AssetLoadPanel panel = new GameObject("AssetLoadPanel").AddComponent<AssetLoadPanel>();
        Engine.RunUntilIdle(Host.IdleSeconds);

        Assert.True(Game.SceneLoaded("init"));
        Assert.Null(Loader.Instance);
        Assert.Equal(1, Loader.GetBundleVersion());
        Assert.True(File.Exists(Application.persistentDataPath + "/bundleData.json"));
        Game.AssertNoException();
    }

    [Fact]
    public void ABundleThatCantBeHadOffersRetry() => Sandbox.Run(typeof(LoaderTests), nameof(RetryBody));

    public static void RetryBody()
    {
        Game.WatchLog();
        // This loader may take "translation" only from the remote store, which can't be reached.
        Loader loader = new GameObject("Loader").AddComponent<Loader>();
        loader.bundleLocations.streaming.Remove("translation");
        AssetLoadPanel panel = new GameObject("AssetLoadPanel").AddComponent<AssetLoadPanel>();
        panel.loaderPrefab = Resources.Load<GameObject>("Prefabs/Loader");
        Engine.RunUntilIdle(Host.IdleSeconds);

        DialogBox dialog = Object.FindObjectOfType<DialogBox>();
        Assert.Equal("Download Error", dialog.title.text);
        Assert.StartsWith("We need to connect to the internet", dialog.message.text);
        Assert.Equal("Retry", dialog.okButton.GetComponentInChildren<Text>().text);
        Assert.False(Game.SceneLoaded("init"));
        Game.AssertNoException();

        // Retry starts a fresh loader from the prefab, which finds every bundle. (The scene change
        // then destroys the dialog, whose OnDisable destroys its parent: the real prefab holds the
        // dialog on a child, the placeholder on its root, so that logs an exception here.)
        dialog.OK();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("init"));
    }
}
