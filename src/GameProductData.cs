/*
 * Product catalogue asset whose entries pair in-game values such as type, value, fate cost,
 * availability and icon with in-app purchase data: an id, a Unity Purchasing product type and ids
 * tagged with store names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

[System.Serializable]
public class StoreSpecificID {
    public string id;
    public string storeName;
}

[System.Serializable]
public class IAPData {
    public string id;
    public ProductType type;
    public List<StoreSpecificID> storeIds;
}

[System.Serializable]
public class GameProduct {
    public GameProductType type;
    public int value;
    public int fateCost;
    public bool available = true;
    public Sprite icon;
    public IAPData iap;
}

[CreateAssetMenu(fileName="products", menuName="Core/Game Product Data", order=5)]
public class GameProductData : ScriptableObject {
    public List<GameProduct> products;
}
