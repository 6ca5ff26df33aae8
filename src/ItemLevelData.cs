/*
 * Serializable pair of an item type name and its level.
 */
using UnityEngine;

[System.Serializable]
public class ItemLevelData {
  public string itemType;
  public int itemLevel;
}
