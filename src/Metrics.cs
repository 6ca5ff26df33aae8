/*
 * Builds DeltaDNA analytics events for custom actions, gold spending, item pickups, load and
 * tutorial progress, and in-app purchases. Every event gets a userScore from the active warband's
 * rating, or 0 when there is none. An event is recorded only once the SDK has started; otherwise
 * it is not sent.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;

public class Metrics
{
    public static void CustomEvent(string eventName, Dictionary<string, object> eventData) {
        var gameEvent = new GameEvent(eventName);
        if (eventData != null) {
            // Each entry of eventData becomes a parameter under its own key; a null dictionary
            // yields an event with only userScore.
            foreach (var key in eventData.Keys) {
                gameEvent.AddParam(key, eventData[key]);
            }
        }
        var warband = GameController.GetActiveWarband();
        gameEvent.AddParam("userScore", warband != null ? warband.GetRating() : 0);
        if (DDNA.Instance.HasStarted) {
            DDNA.Instance.RecordEvent(gameEvent);
        }
    }

    public static GoldType GetGoldTypeFromItem(ItemData itemData) {
        // Armour is checked first; combat and ranged items both count as weapons, and anything
        // else counts as an item.
        if (ItemData.CompareBaseItemType(itemData, typeof(ArmourItemData))) {
            return GoldType.Armour;
        }
        else if (ItemData.CompareBaseItemType(itemData, typeof(CombatItemData)) || ItemData.CompareBaseItemType(itemData, typeof(RangedItemData))) {
            return GoldType.Weapon;
        }
        return GoldType.Item;
    }

    public static void GoldSpent(int amount, GoldType type, string itemID = "", string itemName = "", string itemType = "") {
        string typeString = string.Empty;
        // A type outside these four cases leaves goldType as an empty string.
        switch (type) {
            case GoldType.Warrior: typeString = "warrior"; break;
            case GoldType.Weapon: typeString = "weapon"; break;
            case GoldType.Armour: typeString = "armour"; break;
            case GoldType.Item: typeString = "item"; break;
        }
        var e = new GameEvent("goldSpent")
            .AddParam("goldAmount", amount)
            .AddParam("itemID", itemID)
            .AddParam("itemName", itemName)
            .AddParam("itemType", itemType)
            .AddParam("goldType", typeString);
        var warband = GameController.GetActiveWarband();
        e.AddParam("userScore", warband != null ? warband.GetRating() : 0);
        if (DDNA.Instance.HasStarted) {
            DDNA.Instance.RecordEvent(e);
        }
    }

    public static void ItemCollected(string itemName, string itemType) {
        // The pickup is reported as a reward named Pickup holding one unit of the item.
        var e = new GameEvent("itemCollected").AddParam("reward", new Params()
            .AddParam("rewardName", "Pickup")
            .AddParam("rewardProducts", new Product().AddItem(itemName, itemType, 1)));
        var warband = GameController.GetActiveWarband();
        e.AddParam("userScore", warband != null ? warband.GetRating() : 0);
        if (DDNA.Instance.HasStarted) {
            DDNA.Instance.RecordEvent(e);
        }
    }

    public static void Progress(string section) {
        // The section name itself is the parameter key, set to true, so each section shows up as
        // its own field.
        var e = new GameEvent("initialLoadProgress").AddParam(section, true);
        var warband = GameController.GetActiveWarband();
        e.AddParam("userScore", warband != null ? warband.GetRating() : 0);
        if (DDNA.Instance.HasStarted) {
            DDNA.Instance.RecordEvent(e);
        }
    }

    public static void TutorialProgress(string section) {
        var e = new GameEvent("tutorialProgress").AddParam(section, true);
        var warband = GameController.GetActiveWarband();
        e.AddParam("userScore", warband != null ? warband.GetRating() : 0);
        if (DDNA.Instance.HasStarted) {
            DDNA.Instance.RecordEvent(e);
        }
    }

    public static void RecordTransaction(GameProduct gameProduct, UnityEngine.Purchasing.Product product) {
        var product1 = new DeltaDNA.Product();
        var product2 = new DeltaDNA.Product();
        // product2 carries the real money paid, in minor units: a localized price of 4.99 becomes
        // 499, with any further digits truncated by the int cast.
        product2.SetRealCurrency(product.metadata.isoCurrencyCode, (int) (product.metadata.localizedPrice * 100));
        // product1 carries what was bought: either a warband named from the product's value, or
        // that value as premium Fate currency. Other product types leave it empty.
        if (gameProduct.type == GameProductType.Warband) {
            product1.AddItem(WarbandTemplate.GetWarbandStringFromType((WarbandType)gameProduct.value), "warband", 1);
        }
        else if (gameProduct.type == GameProductType.Fate) {
            product1.AddVirtualCurrency("Fate", "PREMIUM", gameProduct.value);
        }
        var trans = new Transaction("IAP - " + product.metadata.localizedTitle, "PURCHASE", product1, product2).SetProductId(gameProduct.iap.id);
        // The receipt is JSON whose Payload field holds the store data. iOS sends that payload as
        // the receipt, while the Google and Amazon payloads are JSON again and are unpacked one
        // more level.
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            trans.SetServer("APPLE");
            var dict = DeltaDNA.MiniJSON.Json.Deserialize(product.receipt) as Dictionary<string, object>;
            trans.SetReceipt(dict["Payload"] as string);
        }
        else if (Client.GetSocialPlatform() == "google") {
            trans.SetServer("GOOGLE");
            var dict = DeltaDNA.MiniJSON.Json.Deserialize(product.receipt) as Dictionary<string, object>;
            var payload = DeltaDNA.MiniJSON.Json.Deserialize(dict["Payload"] as string) as Dictionary<string, object>;
            // Google purchases send the inner json as the receipt and its signature as a separate
            // parameter.
            trans.SetReceipt(payload["json"] as string);
            trans.AddParam("transactionReceiptSignature", payload["signature"] as string);
        }
        else if (Client.GetSocialPlatform() == "amazon") {
            trans.SetServer("AMAZON");
            var dict = DeltaDNA.MiniJSON.Json.Deserialize(product.receipt) as Dictionary<string, object>;
            var payload = DeltaDNA.MiniJSON.Json.Deserialize(dict["Payload"] as string) as Dictionary<string, object>;
            // Amazon purchases send the receipt id and user id as parameters instead of a receipt.
            trans.AddParam("amazonPurchaseToken", payload["receiptId"] as string);
            trans.AddParam("amazonUserID", payload["userId"] as string);
        }
        var warband = GameController.GetActiveWarband();
        trans.AddParam("userScore", warband != null ? warband.GetRating() : 0);
        if (DDNA.Instance.HasStarted) {
            DDNA.Instance.RecordEvent(trans);
        }
    }

}
