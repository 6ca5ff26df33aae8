using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the warband jobs rest on: the reward tax, the shard value and the save file's crc check and
/// migration.
/// </summary>
public class RulesTests
{
    [Fact]
    public void NetRewardTaxRisesWithEachWarriorBeyondTheFirst()
    {
        // As its comment states: 5 warriors with gross 100 give 42; one warrior pays 50%.
        Assert.Equal(42, GameController.GetNetReward(100, 5));
        Assert.Equal(50, GameController.GetNetReward(100, 1));
    }

    [Fact]
    public void ShardValueDiminishesPerShard()
    {
        // As its comment states: 1 shard gives 50, 2 give 2*50*(1-0.33)=67.
        Assert.Equal(50, GameController.ShardsToGold(1));
        Assert.Equal(67, GameController.ShardsToGold(2));
    }

    [Fact]
    public void SaveFileFailsItsCrcCheckOnceEdited() => Sandbox.Run(typeof(RulesTests), nameof(SaveCrcBody));

    public static void SaveCrcBody()
    {
        WarbandData warband = new WarbandData();
        warband.name = "Grey Rats";
        warband.gold = 120;
        SaveData.SaveWarbandData(1, warband);
        Assert.True(SaveData.ValidateSaveSlot(1));

        string path = Application.persistentDataPath + "/warband1.json";
        File.WriteAllText(path, File.ReadAllText(path).Replace("120", "9999"));
        Assert.False(SaveData.ValidateSaveSlot(1));
        Assert.Null(SaveData.LoadWarbandData(1));
    }

    [Fact]
    public void ASaveWhoseMigrationFailsLoadsAsNone() => Sandbox.Run(typeof(RulesTests), nameof(MigrationBody));

    public static void MigrationBody()
    {
        // A warrior of a template the game no longer holds stops the refresh from the templates.
        Game.Boot();
        WarbandData warband = WarbandTemplate.Instance.GenerateStartingWarband("reikland");
        warband.characters[0].template = "old_captain";
        SaveData.SaveWarbandData(1, warband);
        Assert.Null(SaveData.LoadWarbandData(1));
    }
}
