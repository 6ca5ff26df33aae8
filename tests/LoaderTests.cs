using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The asset-loader boot offers Retry when a bundle can't be had (the boot through the loader is in
/// StartTests).
/// </summary>
public class LoaderTests
{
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

        // Retry starts a fresh loader from the prefab, which finds every bundle, and init opens the start menu.
        dialog.OK();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("start"));
        Game.AssertNoException();
    }
}
