/*
 * Runs one warband-management job per test by calling the named commands the buttons call, then
 * reads the slot back from disk through Saved to check what was written. Every body except
 * FateBody runs under Offline, which points GAME_API_URL at a stopped server for the length of a
 * Sandbox run. FateBody starts a live GameServer itself, because fate has to be bought and spent.
 * NewWarband, OpenEquip and the Click and ClickSkill helpers are the shared steps, also used by
 * WarbandRulesTests. Each helper runs the engine until idle so the panel has reacted before the
 * next assertion, and bodies that change a warband call MenuButton.Continue before reading Saved.
 */
using System;
using System.IO;
using System.Linq;
using DeltaDNA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Warband management, one job a test, run from the methods their buttons call, checking the saved
/// warband: create, save slots, camp hub, shards, roster, hire, shop, equip, skills, customise,
/// stats and injuries, dismiss and the older slot picker.
/// </summary>
public class WarbandTests
{
    /// <summary>
    /// Runs the body with the game pointed at a port nothing listens on, so it plays offline and
    /// calls no outside server.
    /// </summary>
    public static void Offline(Type type, string body)
    {
        // Starting a server and stopping it at once yields a URL that nothing listens on.
        GameServer server = GameServer.Start();
        server.Stop();
        Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        try
        {
            Sandbox.Run(type, body);
        }
        finally
        {
            // Cleared in finally so that a failing body does not leave the dead URL in this
            // process-wide variable for later tests.
            Environment.SetEnvironmentVariable("GAME_API_URL", null);
        }
    }

    /// <summary>Boots and creates a Reikland warband from the faction screen (slot 0), tutorial switched off.</summary>
    public static WarbandData NewWarband()
    {
        Game.Boot();
        Game.Run("FactionPanel.Init");
        // The tutorial flag is cleared between Init and CreateWarband. SaveSlotsBody relies on it
        // being off when it later presses New.
        GameController.GetPlayerData().showTutorial = false;
        Game.Run("FactionPanel.CreateWarband");
        // Returns the live active warband, so changes made to it show in the panels, while Saved
        // reads the disk.
        return GameController.GetActiveWarband();
    }

    /// <summary>Opens the roster, then the equip screen of its first warrior, as a click on the avatar does.</summary>
    public static WarriorPanel OpenEquip()
    {
        Game.Run("WarbandInfoPanel.OpenWarband");
        Game.Run("RosterPanel.Init");
        // The first avatar is the first warrior's. SendMessage invokes its OnMouseUpAsButton
        // handler as a mouse click would, and running until idle lets the equip scene load before
        // WarriorPanel.Init.
        Avatar avatar = DioramaCamera.FindAvatars()[0];
        avatar.SendMessage("OnMouseUpAsButton");
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("WarriorPanel.Init");
        return Object.FindObjectOfType<WarriorPanel>();
    }

    /// <summary>
    /// Reads the slot from disk through SaveData, so assertions see what was written and not the
    /// in-memory warband. ChecksumBody shows it returns null for a slot that fails its checksum.
    /// </summary>
    public static WarbandData Saved(int slot = 0)
    {
        return SaveData.LoadWarbandData(slot);
    }

    [Fact]
    public void CreateWarbandFromTheFactionScreen() => Offline(typeof(WarbandTests), nameof(CreateBody));

    public static void CreateBody()
    {
        // Boots without NewWarband so the faction panel can be checked before any warband exists.
        Game.Boot();
        Game.Run("FactionPanel.Init");
        FactionPanel panel = Object.FindObjectOfType<FactionPanel>();

        // Offline only Reikland is unlocked; it is selected and offers Select.
        Button[] buttons = panel.group.GetComponentsInChildren<Button>();
        // The three faction buttons in order: offline only the first is interactable, whereas
        // after signing in (FateBody) all three are.
        Assert.Equal(new[] { true, false, false }, buttons.Select(b => b.interactable));
        Assert.True(panel.selectButton.gameObject.activeSelf);
        Assert.False(panel.buyButton.gameObject.activeSelf);
        Assert.Equal("Reikland Mercenaries", panel.title.text);

        Game.Run("FactionPanel.CreateWarband");
        WarbandData saved = Saved();
        Assert.Equal("reikland", saved.type);
        Assert.Equal("captain", saved.characters.Single().template);
        // A new warband saves 500 gold, a non-empty shop stock and four hire offers, becomes slot
        // 0 and loads the warband scene.
        Assert.Equal(500, saved.gold);
        Assert.NotEmpty(saved.shopContents);
        Assert.Equal(4, saved.hires.Count);
        Assert.Equal(0, SaveData.LoadPlayerData().activeSlot);
        Assert.True(Game.SceneLoaded("warband"));
        Game.AssertNoException();
    }

    [Fact]
    public void RosterAvatarOpensTheEquipScreen() => Offline(typeof(WarbandTests), nameof(RosterBody));

    public static void RosterBody()
    {
        WarbandData warband = NewWarband();
        // One skill point gives the roster summary a non-zero value to show.
        warband.characters[0].points = 1;
        Game.Run("WarbandInfoPanel.OpenWarband");
        Game.Run("RosterPanel.Init");
        // One warrior, one summary: his skill points.
        SummaryDisplay summary = Object.FindObjectsOfType<SummaryDisplay>().Single();
        Assert.Equal("1", summary.skillText.text);

        // The same avatar click as OpenEquip, done inline so the summary can be checked on the
        // roster first.
        DioramaCamera.FindAvatars()[0].SendMessage("OnMouseUpAsButton");
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("WarriorPanel.Init");
        WarriorPanel panel = Object.FindObjectOfType<WarriorPanel>();

        Assert.True(Game.SceneLoaded("equip"));
        // The click makes the captain MenuSystem's selected character, and WarriorPanel shows that
        // same object, not a copy.
        Assert.Same(warband.characters[0], MenuSystem.SelectedCharacter);
        Assert.Same(warband.characters[0], panel.character);
        Assert.True(panel.CurrentAvatar.Contains(warband.characters[0]));

        // Back on the roster, the warrior's avatar opens his screen again.
        Game.Run("WarriorPanel.Back");
        // Back returns to the roster, and Init runs again so its avatars exist before the second
        // click.
        Game.Run("RosterPanel.Init");
        DioramaCamera.FindAvatars()[0].SendMessage("OnMouseUpAsButton");
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.True(Game.SceneLoaded("equip"));
        Game.AssertNoException();
    }

    [Fact]
    public void SaveSlotsLoadDeleteAndNew() => Offline(typeof(WarbandTests), nameof(SaveSlotsBody));

    public static void SaveSlotsBody()
    {
        // Slot 0 holds Reikland from NewWarband and CreateNewWarband puts Middenheim in slot 1,
        // leaving the third slot empty, as the labels show.
        NewWarband();
        GameController.Instance.CreateNewWarband("middenheim");
        MenuSystem.LoadMenuScreen("load", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("SaveSlotPanel.Init");
        SaveSlotPanel panel = Object.FindObjectOfType<SaveSlotPanel>();
        Text[] labels = panel.group.GetComponentsInChildren<Text>();
        Assert.Equal(new[] { "Reikland Mercenaries", "Middenheim Mercenaries", "Empty" }, labels.Select(t => t.text));

        // Pick slot 0 and load it.
        panel.group.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
        // The button click above selects slot 0, and LoadSlot loads whichever slot is selected.
        Game.Run("SaveSlotPanel.LoadSlot");
        Assert.Equal("reikland", GameController.GetActiveWarband().type);
        Assert.Equal(0, GameController.GetPlayerData().activeSlot);
        Assert.True(Game.SceneLoaded("warband"));

        // Delete slot 1 through its confirm dialog.
        MenuSystem.LoadMenuScreen("load", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("SaveSlotPanel.Init");
        panel = Object.FindObjectOfType<SaveSlotPanel>();
        // Slot 1 is selected and deleted, and the OK answers the confirm dialog. Afterwards its
        // JSON file is gone, slot 0 still loads and New is enabled.
        panel.group.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
        Game.Run("SaveSlotPanel.DeleteSlot");
        Game.Run("DialogBox.OK");
        Assert.False(File.Exists(Application.persistentDataPath + "/warband1.json"));
        Assert.NotNull(Saved(0));
        Assert.True(panel.newButton.interactable);

        // With the tutorial switched off, New opens the faction screen.
        Game.Run("SaveSlotPanel.NewWarband");
        Assert.True(Game.SceneLoaded("faction"));
        Game.AssertNoException();
    }

    [Fact]
    public void CampShowsTheWarbandAndRenamesIt() => Offline(typeof(WarbandTests), nameof(CampBody));

    public static void CampBody()
    {
        NewWarband();
        // The gold label shows the starting 500, and the name label shows the faction's default
        // name.
        Game.Run("WarbandInfoPanel.Init");
        WarbandInfoPanel panel = Object.FindObjectOfType<WarbandInfoPanel>();
        Assert.Equal("500", panel.goldLabel.GetComponent<Text>().text);
        Assert.Equal("Reikland Mercenaries", panel.nameLabel.text);

        // Punctuation is stripped; a bad word is refused with a warning and the name reset.
        panel.nameLabel.text = "Iron, Wolves!";
        // Commas and the exclamation mark are stripped, leaving "Iron Wolves". The second name
        // holds a word the filter refuses, so the previous name stays and the offensive dialog
        // shows.
        Game.Run("WarbandInfoPanel.UpdateName");
        Assert.Equal("Iron Wolves", GameController.GetActiveWarband().name);
        panel.nameLabel.text = "crap band";
        Game.Run("WarbandInfoPanel.UpdateName");
        Assert.Equal("Iron Wolves", GameController.GetActiveWarband().name);
        Assert.Equal(Localisation.GetString("t.dialog.offensive"), Object.FindObjectOfType<DialogBox>().message.text);
        Game.Run("DialogBox.OK");

        Game.Run("MenuButton.Continue");
        // Continue saves, so the new name reads back from disk. The info panel is initialised
        // again before OpenCampaign.
        Assert.Equal("Iron Wolves", Saved().name);
        Game.Run("WarbandInfoPanel.Init");
        Game.Run("WarbandInfoPanel.OpenCampaign");
        Assert.True(Game.SceneLoaded("campaign"));
        Game.AssertNoException();
    }

    [Fact]
    public void SellShardsAfterABattle() => Offline(typeof(WarbandTests), nameof(ShardsBody));

    public static void ShardsBody()
    {
        WarbandData warband = NewWarband();
        // Back from a battle.
        warband.shards = 3;
        warband.canSellShards = true;
        Game.Run("WarbandInfoPanel.Init");

        // The agent offers the sale; a click on the dialog opens the shard panel with every shard.
        // Cancelling, here at none, sells nothing and uses up the offer until the next battle.
        Game.Run("CharacterDialog.OnClick");
        // The panel opens at all three shards, and three decreases bring it to none before Cancel.
        for (int i = 0; i < 3; i++)
        {
            Game.Run("ShardPanel.Decrease");
        }
        Game.Run("ShardPanel.Cancel");
        // Gold stays 500 and canSellShards is now false. To get the offer back, the flag is set
        // again and the info panel reinitialised.
        Assert.Equal(500, warband.gold);
        Assert.False(warband.canSellShards);
        warband.canSellShards = true;
        Game.Run("WarbandInfoPanel.Init");
        Game.Run("CharacterDialog.OnClick");
        ShardPanel shards = Object.FindObjectOfType<ShardPanel>();
        Assert.Equal("3", shards.shardCountLabel.text);
        Assert.True(shards.previousButton.interactable);
        // Starting from 3, two decreases and one increase give 2, which is sold, so one shard
        // stays.
        Game.Run("ShardPanel.Decrease");
        Game.Run("ShardPanel.Decrease");
        Game.Run("ShardPanel.Increase");
        Assert.Equal("2", shards.shardCountLabel.text);
        Game.Run("ShardPanel.Sell");
        Game.Run("MenuButton.Continue");

        WarbandData saved = Saved();
        // The expected gold is worked out with the game's own ShardsToGold and GetNetReward, so it
        // follows whatever those return for two shards.
        Assert.Equal(500 + GameController.GetNetReward(GameController.ShardsToGold(2), 1), saved.gold);
        Assert.Equal(1, saved.shards);
        Assert.False(saved.canSellShards);
        Game.AssertNoException();
    }

    /// <summary>Clicks a button of the loadout: a slot (by slot) or an item of the list (by name).</summary>
    public static void Click(LoadoutPanel loadout, ItemSlot slot)
    {
        // First picks the slot button whose GetSlot matches and throws if the panel has none.
        // Running until idle lets the panel react before the caller asserts.
        loadout.loadoutGroup.GetComponentsInChildren<SlotItemButton>().First(b => b.GetSlot() == slot).Click();
        Engine.RunUntilIdle(Host.IdleSeconds);
    }

    public static void Click(LoadoutPanel loadout, string item)
    {
        // Matches an inventory button by item name; First throws if that item is not listed.
        loadout.inventoryGroup.GetComponentsInChildren<InventoryItemButton>().First(b => b.Item == item).Click();
        Engine.RunUntilIdle(Host.IdleSeconds);
    }

    [Fact]
    public void HireAWarriorForGold() => Offline(typeof(WarbandTests), nameof(HireBody));

    public static void HireBody()
    {
        WarbandData warband = NewWarband();
        MenuSystem.LoadMenuScreen("hire", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        Game.Run("HirePanel.Init");
        HirePanel panel = Object.FindObjectOfType<HirePanel>();
        // Next then Previous returns to the first offer, hires[0]. That offer's template cost must
        // appear in the hire button's localised label.
        Game.Run("HirePanel.NextCharacter");
        Game.Run("HirePanel.PreviousCharacter");
        CharacterData offer = warband.hires[0];
        int cost = WarbandTemplate.Instance.GetWarbandTemplate(WarbandType.Reikland).GetWarriorTemplate(offer.template).cost;
        Assert.Equal(Localisation.GetString("t.hire.label.hire", new System.Collections.Generic.Dictionary<string, object> { { "cost", cost } }),
            panel.hireButton.GetComponentInChildren<Text>().text);

        // The OK answers the hire confirmation and Continue saves. Gold drops by the cost, and the
        // offer becomes the second character and leaves the hire list, four offers down to three.
        Game.Run("HirePanel.AddNewCharacter");
        Game.Run("DialogBox.OK");
        Game.Run("MenuButton.Continue");
        WarbandData saved = Saved();
        Assert.Equal(500 - cost, saved.gold);
        Assert.Equal(offer.name, saved.characters[1].name);
        Assert.Equal(3, saved.hires.Count);
        Game.AssertNoException();
    }

    [Fact]
    public void ShopBuysAndSells() => Offline(typeof(WarbandTests), nameof(ShopBody));

    public static void ShopBody()
    {
        WarbandData warband = NewWarband();
        // Both shop prices are read before buying, because bought items leave the stock.
        int paid = warband.GetShopContentsCost("human_shield_1") + warband.GetShopContentsCost("human_axe_1");
        MenuSystem.LoadMenuScreen("shop", true);
        Engine.RunUntilIdle(Host.IdleSeconds);
        // A filter tapped while the list waits to fill: the left hand's items, each once.
        Host.Command("ShopPanel.Init");
        ShopPanel panel = Object.FindObjectOfType<ShopPanel>();
        // The left-hand filter leaves only the shield in the list, exactly once.
        panel.slotIndicators[(int)ItemSlot.LeftHand].GetComponent<Button>().onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Single(panel.itemList.GetComponentsInChildren<InventoryItemButton>().Select(b => b.Item), "human_shield_1");
        Game.Run("ShopPanel.SelectItem human_shield_1");
        Game.Run("ShopPanel.Buy");
        Game.Run("ShopPanel.SelectItem human_axe_1");
        Game.Run("ShopPanel.Buy");
        // Sell acts on the axe still selected, so the stash keeps only the shield. The on-screen
        // gold text shows the new total before anything is saved.
        Game.Run("ShopPanel.Sell");
        Assert.Contains("text: " + (500 - paid + 8), Host.Screen());
        Game.Run("MenuButton.Continue");

        // Bought at the shop's price, sold at half the list price; bought items leave the stock.
        WarbandData saved = Saved();
        Assert.Equal(500 - paid + 8, saved.gold);
        Assert.Equal(new[] { "human_shield_1" }, saved.stash.Select(i => i.name));
        Assert.DoesNotContain(saved.shopContents, i => i.name == "human_shield_1" || i.name == "human_axe_1");
        Game.AssertNoException();
    }

    [Fact]
    public void EquipBuysFromTheLoadoutAndRemoves() => Offline(typeof(WarbandTests), nameof(EquipBody));

    public static void EquipBody()
    {
        // The axe's shop price is read before the purchase, since a bought item leaves the stock.
        int cost = NewWarband().GetShopContentsCost("human_axe_1");
        OpenEquip();
        Game.Run("WarriorPanel.OpenLoadout");
        LoadoutPanel loadout = Object.FindObjectOfType<LoadoutPanel>();

        // Buy an axe for the right hand; the sword goes to the stash.
        Click(loadout, ItemSlot.RightHand);
        Click(loadout, "human_axe_1");
        // The axe is not owned, so the loadout offers Buy. The OK answers its confirm dialog, and
        // the sword that was in the right hand goes to the stash.
        Assert.True(loadout.buyButton.gameObject.activeSelf);
        Game.Run("LoadoutPanel.Action");
        Game.Run("DialogBox.OK");

        // Take the buckler off.
        Click(loadout, ItemSlot.LeftHand);
        Click(loadout, "human_buckler_1");
        // The equipped buckler offers Remove. ActionRemoveItem puts it in the stash after the
        // sword, which gives the stash order asserted below.
        Assert.True(loadout.removeButton.gameObject.activeSelf);
        Game.Run("LoadoutPanel.ActionRemoveItem");
        Game.Run("MenuButton.Continue");

        WarbandData saved = Saved();
        Assert.Equal(500 - cost, saved.gold);
        Assert.Equal("human_axe_1", saved.characters[0].items.GetSlotItem(ItemSlot.RightHand));
        Assert.Equal("", saved.characters[0].items.GetSlotItem(ItemSlot.LeftHand));
        Assert.Equal(new[] { "human_sword_1", "human_buckler_1" }, saved.stash.Select(i => i.name));
        Game.AssertNoException();
    }

    /// <summary>Clicks the skill button of that id in the open tree.</summary>
    public static void ClickSkill(SkillsPanel skills, string id)
    {
        // Skill buttons are found by GameObject name, which must equal the skill id; First throws
        // if the tree has no such button.
        skills.skillGroup.GetComponentsInChildren<Button>().First(b => b.name == id).onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
    }

    [Fact]
    public void LearnASkill() => Offline(typeof(WarbandTests), nameof(SkillsBody));

    public static void SkillsBody()
    {
        WarbandData warband = NewWarband();
        // A level-up has given the captain two points.
        warband.characters[0].points = 2;
        OpenEquip();
        Game.Run("WarriorPanel.OpenSkills");
        SkillsPanel skills = Object.FindObjectOfType<SkillsPanel>();
        // The skills panel opens on the combat tree.
        Assert.Equal(Localisation.GetString("t.skills.title.combat"), skills.title.text);

        ClickSkill(skills, "combat1");
        Assert.True(skills.unlockButton.interactable);
        // combat1 is unlockable straight away, and the drop from two points to one shows it costs
        // one.
        Game.Run("SkillsPanel.UnlockSkill");
        Game.Run("MenuButton.Continue");

        CharacterData saved = Saved().characters[0];
        Assert.Contains("combat1", saved.skills);
        Assert.Equal(1, saved.points);
        Game.AssertNoException();
    }

    [Fact]
    public void CustomiseNickAndColour() => Offline(typeof(WarbandTests), nameof(CustomiseBody));

    public static void CustomiseBody()
    {
        NewWarband();
        OpenEquip();
        Game.Run("WarriorPanel.OpenCustomise");
        CustomisePanel panel = Object.FindObjectOfType<CustomisePanel>();
        // The hyphen and exclamation mark are stripped, so the nickname saves as RedHand.
        panel.nameInput.text = "Red-Hand!";
        Game.Run("CustomisePanel.UpdateName");
        // UpdateColor is called on the panel directly, and the colour lands in the first custom
        // colour entry.
        panel.UpdateColor(Color.red);
        Game.Run("MenuButton.Continue");

        CharacterData saved = Saved().characters[0];
        Assert.Equal("RedHand", saved.nick);
        Assert.Equal(Color.red, saved.customColors[0].ToColor());
        Game.AssertNoException();
    }

    [Fact]
    public void StatsRankAndInjuriesShowTheirBreakdown() => Offline(typeof(WarbandTests), nameof(StatsBody));

    public static void StatsBody()
    {
        WarbandData warband = NewWarband();
        // An injury value of 2 shows as a single line formatted from that count, with the heal
        // button visible.
        warband.characters[0].injury = 2;
        WarriorPanel panel = OpenEquip();
        WarriorStatsPanel stats = panel.statsPanel;

        // A stat's button opens its breakdown; the rank item opens the rank panel.
        stats.statItems[(int)Characteristic.Strength].item.GetComponent<Button>().onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        // statItems is indexed by the Characteristic value. Clicking Strength opens the info panel
        // labelled with that stat.
        Assert.True(stats.statInfoPanel.gameObject.activeSelf);
        Assert.Equal(Localisation.GetString("t.stat.label.strength"), stats.statInfoPanel.labelText.text);
        Game.Run("WarriorStatsPanel.RankItemPressed");
        Assert.True(stats.rankInfoPanel.gameObject.activeSelf);

        Game.Run("WarriorPanel.OpenInjury");
        Text[] lines = panel.injuryPanel.injuryGroup.GetComponentsInChildren<Text>();
        Assert.Equal(Localisation.GetString("t.injury.outmulti", new System.Collections.Generic.Dictionary<string, object> { { "count", 2 } }), lines.Single().text);
        Assert.True(panel.injuryPanel.healButton.gameObject.activeSelf);
        Game.AssertNoException();
    }

    [Fact]
    public void TheDefenceDetailAddsUpToTheStatLine() => Offline(typeof(WarbandTests), nameof(DefenceBody));

    public static void DefenceBody()
    {
        WarbandData warband = NewWarband();
        // Items are set straight into the captain's slots, without the shop, before the equip
        // screen opens so the stats include them.
        warband.characters[0].items.SetSlotItem(ItemSlot.Armour, "human_light_armour_2");
        warband.characters[0].items.SetSlotItem(ItemSlot.LeftHand, "human_buckler_1");
        WarriorStatsPanel stats = OpenEquip().statsPanel;

        // The base value, the armour's and the buckler's bonus.
        stats.statItems[(int)Characteristic.Defence].item.GetComponent<Button>().onClick.Invoke();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Text[] lines = stats.statInfoPanel.historyGroup.GetComponentsInChildren<Text>();
        // The history lists the base value and then one line per item bonus, with empty texts
        // filtered out. Here 0 + 10 + 5 gives the 15 on the stat's label.
        Assert.Equal(new[] { "0", "+10 (item)", "+5 (item)" }, lines.Select(t => t.text).Where(t => t != ""));
        Assert.Equal("15", stats.statItems[(int)Characteristic.Defence].item.label.text);
        Game.AssertNoException();
    }

    [Fact]
    public void DismissTheLeaderPromotesTheNext() => Offline(typeof(WarbandTests), nameof(DismissBody));

    public static void DismissBody()
    {
        // A warband of the captain, a hired warrior and a second warrior of the Leader type.
        WarbandData warband = NewWarband();
        // The recruit is the first hire offer. The heir is generated from the Reikland captain
        // template, so there is a second warrior to promote.
        CharacterData recruit = warband.AddCharacter(warband.hires[0]);
        warband.AddToWarband(recruit);
        CharacterData heir = warband.AddCharacter(WarbandTemplate.Instance.GenerateCharacter("reikland", "captain"));
        warband.AddToWarband(heir);
        OpenEquip();
        // The equip screen opens on the captain. Next shows the recruit and Previous goes back, so
        // FireWarrior dismisses the captain.
        Game.Run("WarriorPanel.NextCharacter");
        Assert.Same(recruit, Object.FindObjectOfType<WarriorPanel>().character);
        Game.Run("WarriorPanel.PreviousCharacter");

        Game.Run("WarriorPanel.FireWarrior");
        // The first OK confirms the dismissal. The promotion dialog that follows names the heir,
        // and closing it returns to the roster.
        Game.Run("DialogBox.OK");
        Assert.Equal(Localisation.GetString("t.results.msg.promotion", new System.Collections.Generic.Dictionary<string, object> { { "name", heir.GetName() } }),
            Object.FindObjectOfType<DialogBox>().message.text);
        Game.Run("DialogBox.OK");
        Assert.True(Game.SceneLoaded("roster"));
        Game.Run("MenuButton.Continue");

        WarbandData saved = Saved();
        // The captain is gone: the saved order is recruit then heir, and only the heir is marked
        // leader.
        Assert.Equal(new[] { recruit.name, heir.name }, saved.characters.Select(c => c.name));
        Assert.Equal(new[] { false, true }, saved.characters.Select(c => c.leader));
        Game.AssertNoException();
    }

    /// <summary>
    /// Runs in the sandbox without Offline, because this body starts a live server and uses its
    /// accounts.
    /// </summary>
    [Fact]
    public void FateHiresSwordsAndHealsOnline() => Sandbox.Run(typeof(WarbandTests), nameof(FateBody));

    public static void FateBody()
    {
        // The server stays up for the whole body; it is stopped and the variable cleared in
        // finally.
        GameServer server = GameServer.Start();
        Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
        try
        {
            // Signed in, a new account owns Reikland only: Middenheim can be picked and shows Buy.
            Game.Boot();
            // Continue on the start panel signs in against the live server.
            Game.Run("StartPanel.Continue");
            Game.Run("FactionPanel.Init");
            FactionPanel faction = Object.FindObjectOfType<FactionPanel>();
            Button[] buttons = faction.group.GetComponentsInChildren<Button>();
            Assert.All(buttons, b => Assert.True(b.interactable));
            // The second faction is not owned, so it shows Buy and hides Select. The first is then
            // picked again before creating.
            buttons[1].onClick.Invoke();
            Engine.RunUntilIdle(Host.IdleSeconds);
            Assert.True(faction.buyButton.gameObject.activeSelf);
            Assert.False(faction.selectButton.gameObject.activeSelf);
            buttons[0].onClick.Invoke();
            GameController.GetPlayerData().showTutorial = false;
            Game.Run("FactionPanel.CreateWarband");

            // With more than three warriors a hired sword is offered, for fate.
            WarbandData warband = GameController.GetActiveWarband();
            // Three hire offers join the captain, making four warriors. GenerateCharacters then
            // refills the offers, and hires[0] is the hired sword.
            for (int i = 0; i < 3; i++)
            {
                warband.AddToWarband(warband.AddCharacter(warband.hires[i]));
            }
            HirePanel.GenerateCharacters(warband);
            CharacterData sword = warband.hires[0];
            MenuSystem.LoadMenuScreen("hire", true);
            Engine.RunUntilIdle(Host.IdleSeconds);
            Game.Run("HirePanel.Init");
            // Without fate, the confirmed hire opens the IAP panel and the sword is not added.
            Game.Run("HirePanel.AddNewCharacter");
            Game.Run("DialogBox.OK");
            Assert.NotNull(Object.FindObjectOfType<IAPPanel>());
            Assert.DoesNotContain(sword, warband.characters);

            // The account is looked up by the DDNA user id the game signed in with, and its Fate
            // is read after each spend.
            Account account = server.GetAccount(DDNA.Instance.UserID);
            server.GiveFate(DDNA.Instance.UserID, 20);
            // Once 20 fate is given, the hire goes through and costs the sword template's
            // fateCost.
            Game.Run("HirePanel.AddNewCharacter");
            Game.Run("DialogBox.OK");
            int fateCost = warband.GetTemplate().GetWarriorTemplate(sword.template).fateCost;
            Assert.Equal(20 - fateCost, account.Fate);

            // Heal the captain's injury from the injury panel.
            warband.characters[0].injury = 1;
            OpenEquip();
            Game.Run("WarriorPanel.OpenInjury");
            // Healing the single injury takes one more fate, from 20 - fateCost to 19 - fateCost,
            // and clears the injury.
            Game.Run("HealButton.TryHeal");
            Assert.Equal(19 - fateCost, account.Fate);
            Game.Run("MenuButton.Continue");

            WarbandData saved = Saved();
            // The captain, three hires and the sword make five characters, so the sword is saved
            // at index 4 as a HiredSword.
            Assert.Equal(WarriorType.HiredSword, saved.characters[4].type);
            Assert.Equal(0, saved.characters[0].injury);
            Game.AssertNoException();
        }
        finally
        {
            server.Stop();
            Environment.SetEnvironmentVariable("GAME_API_URL", null);
        }
    }

    [Fact]
    public void OlderSlotPickerAssignsEditsAndSwaps() => Offline(typeof(WarbandTests), nameof(SlotPickerBody));

    public static void SlotPickerBody()
    {
        WarbandData warband = NewWarband();
        // The recruit is added to the warband's characters but not placed in a slot, so the slot
        // picker can offer it.
        CharacterData recruit = warband.AddCharacter(warband.hires[0]);
        Game.Run("WarbandSelectPanel.Init");
        WarbandSelectPanel panel = Object.FindObjectOfType<WarbandSelectPanel>();
        WarriorButton[] slots = panel.warbandGroup.GetComponentsInChildren<WarriorButton>();
        // The older picker shows eight slot buttons.
        Assert.Equal(8, slots.Length);

        // An empty slot opens the warrior list; picking the recruit puts it in that slot.
        slots[2].Select();
        Engine.RunUntilIdle(Host.IdleSeconds);
        // Selecting empty slot 2 opened the select panel. The recruit's button is found by its
        // data, and clicking it fills the slot and closes the panel.
        CharacterButton pick = panel.selectPanel.group.GetComponentsInChildren<CharacterButton>().First(b => b.data == recruit);
        pick.Click();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Equal(recruit.GetName(), slots[2].nameLabel.text);
        Assert.False(panel.selectPanel.gameObject.activeSelf);

        // Dragging one roster button onto another slot swaps their warriors (slots and buttons as a scene holds them).
        RosterButton[] buttons = new RosterButton[2];
        RosterSlot[] rosterSlots = new RosterSlot[2];
        for (int i = 0; i < 2; i++)
        {
            // The slot and button prefabs load from Resources, and each button is parented to its
            // slot. Init and SetupCharacter give button i the warband's character i, the captain
            // and then the recruit.
            rosterSlots[i] = ((GameObject)Object.Instantiate(Resources.Load("RosterSlot"))).GetComponent<RosterSlot>();
            buttons[i] = ((GameObject)Object.Instantiate(Resources.Load("RosterButton"))).GetComponent<RosterButton>();
            buttons[i].transform.SetParent(rosterSlots[i].transform, false);
            buttons[i].Init(RosterButtonType.Warband, i);
            buttons[i].SetupCharacter(warband.characters[i]);
        }
        // The drag handlers are called directly with null event data: button 0 is dragged, dropped
        // on slot 1 and released. The swap leaves the recruit on button 0 with its slot set to 0.
        buttons[0].OnBeginDrag(null);
        rosterSlots[1].OnDrop(null);
        buttons[0].OnEndDrag(null);
        Assert.Same(recruit, buttons[0].Data);
        Assert.Equal(0, recruit.slot);

        // Edit selects that button's warrior and opens the equip scene.
        buttons[0].Edit();
        Engine.RunUntilIdle(Host.IdleSeconds);
        Assert.Same(recruit, MenuSystem.SelectedCharacter);
        Assert.True(Game.SceneLoaded("equip"));
        Game.AssertNoException();
    }
}
