/*
 * Checks the store screens end to end: listing packs and factions, buying with money or with fate,
 * restoring, and the dialogs each outcome shows. Purchases go through BillingStandIn, which leaves
 * a purchase unpaid unless PayNextPurchase is called first. SignedIn starts a local GameServer and
 * points GAME_API_URL at it before booting and continuing a saved warband. It then gives the body
 * that server and the account matching the analytics user id. DeclinedBody runs offline instead,
 * so any step that needs the server shows the server-error dialog.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The store: fate packs, the not-enough-fate dialog and faction unlocks, on the billing stand-in.
/// </summary>
public class StoreTests
{
    /// <summary>
    /// Opens the fate store: its scene (with the diorama's FateModels), then the panel's Init.
    /// </summary>
    static FatePurchasePanel OpenFateStore()
    {
        // The scene is loaded before Init, so the diorama's FateModels exist when the panel
        // selects its first pack.
        Game.Run("MenuSystem.LoadMenuScreen iap_store");
        Game.Run("FatePurchasePanel.Init");
        return Object.FindObjectOfType<FatePurchasePanel>();
    }

    /// <summary>
    /// Runs the body with a server stand-in on a free port, booted and signed in with a saved warband.
    /// </summary>
    static void SignedIn(Action<GameServer, Account> body)
    {
        GameServer server = GameServer.Start();
        // Set before Game.Boot so that the client sends its requests to this server.
        Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        try
        {
            Game.Boot();
            SaveData.SavePlayerData(PlayerData.Create());
            SaveData.SaveWarbandData(0, WarbandTemplate.Instance.GenerateStartingWarband("reikland"));
            Game.Run("StartPanel.Continue");
            // The account is looked up by the analytics user id, which the client signs in with.
            body(server, server.GetAccount(DeltaDNA.DDNA.Instance.UserID));
        }
        finally
        {
            server.Stop();
            // The variable is cleared even when the body fails, so later tests never reach a
            // stopped server.
            Environment.SetEnvironmentVariable("GAME_API_URL", null);
        }
    }

    static string DialogMessage()
    {
        // This reads the first DialogBox found, so each check closes the previous dialog first.
        return Object.FindObjectOfType<DialogBox>().message.text;
    }

    [Fact]
    public void ADeclinedFatePackChangesNothing() => WarbandTests.Offline(typeof(StoreTests), nameof(DeclinedBody));

    public static void DeclinedBody()
    {
        Game.Boot();
        // The fate balance of 5 is kept in PlayerPrefs and shown in the resource panel.
        PlayerPrefs.SetInt("fate", 5);
        FatePurchasePanel panel = OpenFateStore();

        // The fate packs are listed, fate10 is shown with its model and price, and the balance.
        Assert.Equal(3, panel.group.transform.childCount);
        // The first of the three packs, fate10, is selected on open.
        Assert.Equal("fate10", panel.itemName.text);
        Assert.Equal("$0.99", panel.buyButton.GetComponentInChildren<Text>().text);
        FateModels models = Object.FindObjectOfType<FateModels>();
        Assert.True(models.fateModels[0].activeSelf);
        Assert.False(models.fateModels[1].activeSelf);
        Assert.Equal("5", panel.resourcePanel.fate.GetComponentInChildren<Text>(true).text);

        // Selecting the second pack switches both the name and the model shown.
        panel.group.transform.GetChild(1).GetComponent<ProductButton>().Select();
        Assert.Equal("fate50", panel.itemName.text);
        Assert.True(models.fateModels[1].activeSelf);

        // The billing stand-in answers unpaid: the dialog says so and nothing changes.
        Game.Run("FatePurchasePanel.Purchase");
        Assert.Equal(Localisation.GetString("t.iap.dialog.declined"), DialogMessage());
        Assert.Equal(5, PlayerData.GetFate());
        // The unlocked warbands are unchanged: only Reikland.
        Assert.Equal(WarbandType.Reikland, PlayerData.GetWarbands());

        // There is nothing to restore.
        Game.Run("DialogBox.Close");
        Game.Run("FatePurchasePanel.Restore");
        Assert.Equal(Localisation.GetString("t.iap.dialog.restore"), DialogMessage());

        // Offline, the not-enough-fate dialog cannot learn what is owned: it says so.
        Game.Run("DialogBox.Close");
        // Offline, asking the dialog for fate products shows the server-error message.
        Game.Run("IAPPanel.ShowDialog Fate");
        Assert.Equal(Localisation.GetString("t.iap.dialog.servererror"), DialogMessage());
        Game.AssertNoException();
    }

    [Fact]
    public void APaidFatePackIsValidatedAndRaisesTheBalance() => Sandbox.Run(typeof(StoreTests), nameof(PaidBody));

    public static void PaidBody() => SignedIn((server, account) =>
    {
        FatePurchasePanel panel = OpenFateStore();
        // The server must accept the receipt and the next purchase must be paid; both are needed
        // for fate to arrive.
        server.AcceptReceipts = true;
        BillingStandIn.PayNextPurchase();

        Game.Run("FatePurchasePanel.Purchase");

        Assert.Contains("POST /purchases/validate", server.Requests);
        // After validation, the last request refetches the account, which is how the client learns
        // the new balance.
        Assert.Equal("GET /accounts/me", server.Requests[server.Requests.Count - 1]);
        // The fate10 pack adds 10 to a balance of 0, and the account, PlayerData and the label all
        // agree.
        Assert.Equal(10, account.Fate);
        Assert.Equal(10, PlayerData.GetFate());
        Assert.Equal("10", panel.resourcePanel.fate.GetComponentInChildren<Text>(true).text);
        Assert.True(panel.fateReceived.activeSelf);
        Assert.Null(Object.FindObjectOfType<DialogBox>());
        Game.AssertNoException();
    });

    [Fact]
    public void TheNotEnoughFateDialogSellsForMoneyOrFateAndCloses() => Sandbox.Run(typeof(StoreTests), nameof(DialogBody));

    public static void DialogBody() => SignedIn((server, account) =>
    {
        bool closed = false;
        // The callback only records that the dialog closed, which is checked at the end.
        IAPPanel.ShowDialog(GameProductType.Warband, () => closed = true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        IAPPanel panel = Object.FindObjectOfType<IAPPanel>();
        // Two warband products are listed, and the label for owning none of them is shown.
        Assert.Equal(2, panel.group.transform.childCount);
        Assert.True(panel.emptyLabel.activeSelf);

        panel.group.transform.GetChild(0).GetComponent<ProductButton>().Select();
        Assert.Equal("warband_middenheim", panel.itemName.text);
        Assert.Equal("100", panel.fateButton.GetComponentInChildren<Text>().text);

        // Unpaid, and without the fate: nothing changes.
        Game.Run("IAPPanel.Purchase");
        Assert.Equal(Localisation.GetString("t.iap.dialog.declined"), DialogMessage());
        Game.Run("DialogBox.Close");
        Game.Run("IAPPanel.PurchaseWithFate");
        // The account holds no fate against a price of 100, and the server refuses, which shows
        // the server-error message.
        Assert.Equal(Localisation.GetString("t.iap.dialog.servererror"), DialogMessage());
        Game.Run("DialogBox.Close");
        Game.Run("IAPPanel.Restore");
        Assert.Equal(Localisation.GetString("t.iap.dialog.restore"), DialogMessage());
        Game.Run("DialogBox.Close");
        Assert.Equal(0, account.Fate);
        Assert.Equal(WarbandType.Reikland, (WarbandType)account.Warbands);
        Assert.Equal(WarbandType.Reikland, PlayerData.GetWarbands());
        Assert.False(panel.ownedGroup.activeSelf);

        // With the fate the test gives, the faction is bought and shown as owned.
        server.GiveFate(account.UserID, 150);
        Game.Run("IAPPanel.PurchaseWithFate");
        // 150 minus the price of 100 leaves 50, on the account and on the client alike.
        Assert.Equal(50, account.Fate);
        Assert.Equal(50, PlayerData.GetFate());
        Assert.True(panel.ownedGroup.activeSelf);
        Assert.False(panel.fateButton.activeSelf);

        Game.Run("IAPPanel.Close");
        // Close runs the callback passed to ShowDialog and removes the panel.
        Assert.True(closed);
        Assert.Null(Object.FindObjectOfType<IAPPanel>());
        Game.AssertNoException();
    });

    [Fact]
    public void AFactionBoughtWithFateBecomesSelectable() => Sandbox.Run(typeof(StoreTests), nameof(FactionBody));

    public static void FactionBody() => SignedIn((server, account) =>
    {
        // Exactly the price is given, so the balance ends at 0 after the purchase.
        server.GiveFate(account.UserID, 100);
        Game.Run("MenuSystem.LoadMenuScreen faction");
        Game.Run("FactionPanel.Init");
        FactionPanel panel = Object.FindObjectOfType<FactionPanel>();
        // The second faction button is the one for Middenheim. The engine then runs so the
        // selection can show the buy button.
        panel.group.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(panel.buyButton.gameObject.activeSelf);

        Game.Run("FactionPanel.BuyWarband");
        // BuyWarband opens the purchase panel for that faction, priced at 100 fate.
        Assert.Equal("warband_middenheim", panel.purchasePanel.title.text);
        Assert.Equal("100", panel.purchasePanel.fateButton.GetComponentInChildren<Text>().text);

        // Unpaid for money, then bought with the fate the test gave.
        Game.Run("WarbandPurchasePanel.Purchase");
        // The money purchase is unpaid, so the dialog says declined and the owned warbands are
        // unchanged.
        Assert.Equal(Localisation.GetString("t.iap.dialog.declined"), DialogMessage());
        Assert.Equal(WarbandType.Reikland, PlayerData.GetWarbands());
        Game.Run("DialogBox.Close");
        Game.Run("WarbandPurchasePanel.PurchaseWithFate");
        Assert.Equal(0, account.Fate);
        // Warbands are flags, so the new faction is added next to Reikland.
        Assert.Equal(WarbandType.Reikland | WarbandType.Middenheim, PlayerData.GetWarbands());
        Assert.True(panel.selectButton.gameObject.activeSelf);
        Assert.False(panel.buyButton.gameObject.activeSelf);
        Game.AssertNoException();
    });
}
