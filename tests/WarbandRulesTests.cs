/*
 * Checks the game's limits and refusals by driving the real panels through the named commands
 * their buttons call, then reading the scene, the live warband or the saved slot. Each test hands
 * a static body to WarbandTests.Offline, and most bodies start from WarbandTests.NewWarband, so
 * the active warband is a fresh one in slot 0 with 500 gold. Refusals are read through DialogText.
 * Most bodies end with Game.AssertNoException, so a refused action must also log no exception.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules the warband jobs rest on: slot and warband limits, gold checks, item slot rules, skill
/// dependencies and the save checksum.
/// </summary>
public class WarbandRulesTests
{
    /// <summary>
    /// Reads the message of the dialog now open. FindObjectOfType returns null when no DialogBox
    /// exists, so calling this with no dialog up throws instead of returning text.
    /// </summary>
    static string DialogText()
    {
        return Object.FindObjectOfType<DialogBox>().message.text;
    }

    [Fact]
    public void SlotAndWarbandLimits() => WarbandTests.Offline(typeof(WarbandRulesTests), nameof(LimitsBody));

    /// <summary>
    /// Fills every save slot and checks that one more create is refused. It then checks that a
    /// warband at its template's warrior limit cannot hire.
    /// </summary>
    public static void LimitsBody()
    {
        WarbandData first = WarbandTests.NewWarband();
        // NewWarband took slot 0, and these two creates take slots 1 and 2, which the active slot
        // of 2 confirms. Each create is preceded by FactionPanel.Init, as in NewWarband.
        for (int i = 0; i < 2; i++)
        {
            Game.Run("FactionPanel.Init");
            Game.Run("FactionPanel.CreateWarband");
        }
        Assert.Equal(2, GameController.GetPlayerData().activeSlot);

        // A fourth warband finds no free slot and changes nothing.
        WarbandData third = GameController.GetActiveWarband();
        Game.Run("FactionPanel.Init");
        Game.Run("FactionPanel.CreateWarband");
        Assert.Equal("No slots free", DialogText());
        // Assert.Same shows the refused create did not replace the active warband. The next line
        // shows it did not overwrite the captain saved in slot 0.
        Assert.Same(third, GameController.GetActiveWarband());
        Assert.Equal(first.characters[0].name, WarbandTests.Saved(0).characters[0].name);
        // Closes the refusal, so the next DialogText reads the hire dialog and not this one.
        Game.Run("DialogBox.OK");

        // A warband at its warrior limit cannot hire.
        while (third.GetCharacterCount() < third.GetTemplate().warriorLimit)
        {
            // Generated warriors go through both AddCharacter and AddToWarband until
            // GetCharacterCount reaches the template's warriorLimit.
            third.AddToWarband(third.AddCharacter(third.GetTemplate().GenerateCharacter("warrior")));
        }
        MenuSystem.LoadMenuScreen("hire", true);
        // Lets the hire scene finish loading before its panel is initialised.
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("HirePanel.Init");
        Game.Run("HirePanel.AddNewCharacter");
        Assert.Equal(Localisation.GetString("t.hire.dialog.nospace"), DialogText());
        Game.AssertNoException();
    }

    [Fact]
    public void GoldChecksRefuseWhatTheWarbandCannotPay() => WarbandTests.Offline(typeof(WarbandRulesTests), nameof(GoldBody));

    public static void GoldBody()
    {
        WarbandData warband = WarbandTests.NewWarband();
        // Gold is set to exactly the shop's price for the shield. The axe tried first is then
        // expected to be refused, and buying the shield leaves zero gold.
        warband.gold = warband.GetShopContentsCost("human_shield_1");
        string noGold = Localisation.GetString("t.shop.dialog.nogold");

        // The shop sells at exactly the gold held, and refuses one gold short.
        MenuSystem.LoadMenuScreen("shop", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("ShopPanel.Init");
        Game.Run("ShopPanel.SelectItem human_axe_1");
        Game.Run("ShopPanel.Buy");
        Assert.Equal(noGold, DialogText());
        Game.Run("DialogBox.OK");
        Game.Run("ShopPanel.SelectItem human_shield_1");
        Game.Run("ShopPanel.Buy");
        Assert.Equal(0, warband.gold);
        Assert.Equal(1, warband.GetItemCount("human_shield_1"));

        // So do the loadout and the hire screen.
        WarbandTests.OpenEquip();
        Game.Run("WarriorPanel.OpenLoadout");
        LoadoutPanel loadout = Object.FindObjectOfType<LoadoutPanel>();
        // With zero gold, picking a dagger for the right hand offers a buy, which the loadout
        // refuses, so the starting sword stays in that hand.
        WarbandTests.Click(loadout, ItemSlot.RightHand);
        WarbandTests.Click(loadout, "human_dagger_1");
        Game.Run("LoadoutPanel.Action");
        Assert.Equal(noGold, DialogText());
        Game.Run("DialogBox.OK");
        Assert.Equal("human_sword_1", warband.characters[0].items.GetSlotItem(ItemSlot.RightHand));

        MenuSystem.LoadMenuScreen("hire", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("HirePanel.Init");
        // The first OK answers the hire panel's confirm dialog. Only after it does the nogold
        // dialog appear, and the roster stays at the captain alone.
        Game.Run("HirePanel.AddNewCharacter");
        Game.Run("DialogBox.OK");
        Assert.Equal(Localisation.GetString("t.hire.dialog.nogold"), DialogText());
        Assert.Equal(1, warband.GetCharacterCount());
        Game.AssertNoException();
    }

    [Fact]
    public void ItemSlotRulesTwoHandedPouchAndHiredSwords() => WarbandTests.Offline(typeof(WarbandRulesTests), nameof(ItemSlotBody));

    public static void ItemSlotBody()
    {
        WarbandData warband = WarbandTests.NewWarband();
        CharacterData captain = warband.characters[0];
        // The long sword and the ale go into the stash for the loadout to offer. The sellsword
        // becomes a second warrior for the last check.
        warband.AddItem("human_long_sword_1");
        warband.AddItem("human_ale");
        CharacterData sword = warband.AddCharacter(warband.GetTemplate().GenerateCharacter("sellsword"));
        warband.AddToWarband(sword);
        WarbandTests.OpenEquip();
        Game.Run("WarriorPanel.OpenLoadout");
        LoadoutPanel loadout = Object.FindObjectOfType<LoadoutPanel>();

        // A two-handed weapon empties the other hand; a shield then empties the two-handed hand.
        WarbandTests.Click(loadout, ItemSlot.RightHand);
        WarbandTests.Click(loadout, "human_long_sword_1");
        Game.Run("LoadoutPanel.Action");
        Assert.Equal("human_long_sword_1", captain.items.GetSlotItem(ItemSlot.RightHand));
        Assert.Equal("", captain.items.GetSlotItem(ItemSlot.LeftHand));
        // Equipping the long sword sent the captain's starting buckler to the stash, count 1.
        // Equipping the buckler again brings that count back to zero.
        Assert.Equal(1, warband.GetItemCount("human_buckler_1"));
        WarbandTests.Click(loadout, ItemSlot.LeftHand);
        WarbandTests.Click(loadout, "human_buckler_1");
        Game.Run("LoadoutPanel.Action");
        Assert.Equal("human_buckler_1", captain.items.GetSlotItem(ItemSlot.LeftHand));
        Assert.Equal("", captain.items.GetSlotItem(ItemSlot.RightHand));
        Assert.Equal(0, warband.GetItemCount("human_buckler_1"));

        // The items panel fills the pouch slot chosen.
        loadout.selectButtons[(int)ItemPanels.Items].onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        // On the Items panel the loadout group's slot buttons are the pouches. Index 1 picks the
        // second pouch, where the ale shows in the four-pouch array.
        loadout.loadoutGroup.GetComponentsInChildren<SlotItemButton>()[1].Click();
        Engine.RunUntilIdle(Host.IdleSeconds);
        WarbandTests.Click(loadout, "human_ale");
        Game.Run("LoadoutPanel.Action");
        Assert.Equal(new[] { "", "human_ale", "", "" }, captain.items.pouches.Select(p => p.item));

        // A hired sword keeps its weapons: no action is offered outside the pouch.
        Game.Run("WarriorPanel.NextCharacter");
        loadout.selectButtons[(int)ItemPanels.Weapons].onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        WarbandTests.Click(loadout, ItemSlot.RightHand);
        WarbandTests.Click(loadout, "human_long_sword_1");
        Assert.False(loadout.removeButton.gameObject.activeSelf || loadout.equipButton.gameObject.activeSelf || loadout.buyButton.gameObject.activeSelf);
        Game.AssertNoException();
    }

    [Fact]
    public void SkillsNeedTheirDependencyAndThePoints() => WarbandTests.Offline(typeof(WarbandRulesTests), nameof(SkillBody));

    public static void SkillBody()
    {
        WarbandData warband = WarbandTests.NewWarband();
        CharacterData captain = warband.characters[0];
        // Two points is what combat4 needs, so nothing must be spent before it.
        captain.points = 2;
        WarbandTests.OpenEquip();
        Game.Run("WarriorPanel.OpenSkills");
        SkillsPanel skills = Object.FindObjectOfType<SkillsPanel>();

        // combat4 needs combat1 or combat2 first, then two points.
        WarbandTests.ClickSkill(skills, "combat4");
        Assert.False(skills.unlockButton.interactable);
        WarbandTests.ClickSkill(skills, "combat2");
        // Unlocking combat2 spends points, so combat4 stays locked for want of points even though
        // its dependency is met. The points are then put back to two.
        Game.Run("SkillsPanel.UnlockSkill");
        WarbandTests.ClickSkill(skills, "combat4");
        Assert.False(skills.unlockButton.interactable);
        captain.points = 2;
        WarbandTests.ClickSkill(skills, "combat4");
        Assert.True(skills.unlockButton.interactable);
        Game.Run("SkillsPanel.UnlockSkill");
        Assert.Equal(new[] { "combat2", "combat4" }, captain.skills);
        // Going from two points to zero shows combat4 costs both. The skills list keeps unlocks in
        // the order they were made.
        Assert.Equal(0, captain.points);
        Game.AssertNoException();
    }

    [Fact]
    public void ASlotWhoseChecksumFailsIsReportedAndNotLoaded() => WarbandTests.Offline(typeof(WarbandRulesTests), nameof(ChecksumBody));

    public static void ChecksumBody()
    {
        WarbandTests.NewWarband();
        string path = Application.persistentDataPath + "/warband0.json";
        // Editing the gold in the saved JSON without redoing its checksum makes the slot fail
        // verification. The replace depends on the new warband's 500 gold appearing in exactly
        // that JSON spelling.
        File.WriteAllText(path, File.ReadAllText(path).Replace("\"gold\": 500", "\"gold\": 5000"));

        // LoadWarbandData returns null for the bad slot. ValidateSaveData runs as a coroutine on
        // the GameController, so the engine runs until idle before its dialog is read.
        Assert.Null(SaveData.LoadWarbandData(0));
        GameController.Instance.StartCoroutine(SaveData.ValidateSaveData());
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Equal("Slot 0 is corrupted\n The data has been deleted", DialogText());
        Game.Run("DialogBox.OK");

        MenuSystem.LoadMenuScreen("load", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("SaveSlotPanel.Init");
        SaveSlotPanel panel = Object.FindObjectOfType<SaveSlotPanel>();
        // Validation deleted the slot, so the load screen labels it empty and keeps Load disabled.
        Assert.Equal(Localisation.GetString("t.load.label.empty"), panel.group.GetComponentsInChildren<Text>()[0].text);
        Assert.False(panel.loadButton.interactable);
        // The mismatch is logged by the game on purpose, so no check for logged exceptions here.
    }
}
