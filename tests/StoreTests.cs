using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The store: fate packs, the not-enough-fate dialog and faction unlocks, on the billing stand-in.
/// </summary>
public class StoreTests
{
    /// <summary>
    /// Opens the fate store: its scene with the diorama's FateModels, then the panel's Init.
    /// </summary>
    static FatePurchasePanel OpenFateStore()
    {
        Game.Run("MenuSystem.LoadMenuScreen iap_store");
        new GameObject("FateModels").AddComponent<FateModels>();
        Game.Run("FatePurchasePanel.Init");
        return Object.FindObjectOfType<FatePurchasePanel>();
    }

    static string DialogMessage()
    {
        return Object.FindObjectOfType<DialogBox>().message.text;
    }

    [Fact]
    public void ADeclinedFatePackChangesNothing() => Sandbox.Run(typeof(StoreTests), nameof(DeclinedBody));

    public static void DeclinedBody()
    {
        Game.Boot();
        PlayerPrefs.SetInt("fate", 5);
        FatePurchasePanel panel = OpenFateStore();

        // The fate packs are listed, fate10 is shown with its model and price, and the balance.
        Assert.Equal(3, panel.group.transform.childCount);
        Assert.Equal("fate10", panel.itemName.text);
        Assert.Equal("$0.99", panel.buyButton.GetComponentInChildren<Text>().text);
        FateModels models = Object.FindObjectOfType<FateModels>();
        Assert.True(models.fateModels[0].activeSelf);
        Assert.False(models.fateModels[1].activeSelf);
        Assert.Equal("5", panel.resourcePanel.fate.GetComponentInChildren<Text>(true).text);

        panel.group.transform.GetChild(1).GetComponent<ProductButton>().Select();
        Assert.Equal("fate50", panel.itemName.text);
        Assert.True(models.fateModels[1].activeSelf);

        // The billing stand-in answers unpaid: the dialog says so and nothing changes.
        Game.Run("FatePurchasePanel.Purchase");
        Assert.Equal(Localisation.GetString("t.iap.dialog.declined"), DialogMessage());
        Assert.Equal(5, PlayerData.GetFate());
        Assert.Equal(WarbandType.Reikland, PlayerData.GetWarbands());

        // There is nothing to restore.
        Game.Run("DialogBox.Close");
        Game.Run("FatePurchasePanel.Restore");
        Assert.Equal(Localisation.GetString("t.iap.dialog.restore"), DialogMessage());
        Game.AssertNoException();
    }
}
