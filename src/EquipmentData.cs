/*
 * Holds a character's gear as item strings: one SlotData for each ItemSlot value 0 to 3 plus
 * POUCH_COUNT pouch entries, with an empty string meaning nothing equipped. Getters and setters
 * find slots by type and pouches by index, and Copy builds a separate copy. ColorData stores RGBA
 * as 0–255 integers and converts to and from Unity Color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EquipmentData
{
	public const int POUCH_COUNT = 4;
	public List<SlotData> slots = new List<SlotData>();
	public List<SlotData> pouches = new List<SlotData>();

	public EquipmentData()
	{
		for(int i = 0; i < 4; ++i)
		{
			// Casting 0 to 3 to ItemSlot makes the first four enum values the fixed slots.
			slots.Add(new SlotData((ItemSlot)i, string.Empty));
		}
		
		for(int i = 0; i < POUCH_COUNT; ++i)
		{
			pouches.Add(new SlotData(ItemSlot.Pouch, string.Empty));
		}
	}

	public string GetSlotItem(ItemSlot slot)
	{
		for(int i = 0; i < slots.Count; ++i)
		{
			if(slots[i].slotType == slot)
			{
				return slots[i].item;
			}
		}
		// A slot type not among the four yields an empty string.
		return string.Empty;
	}
	
	public void SetSlotItem(ItemSlot slot, string item)
	{
		for(int i = 0; i < slots.Count; ++i)
		{
			if(slots[i].slotType == slot)
			{
				// Every slot of that type is updated; an unknown type changes nothing.
				slots[i].item = item;
			}
		}
	}
	
	public string GetPouchItem(int index)
	{
		// An index at or past the pouch count returns an empty string instead of indexing.
		if(index < pouches.Count && pouches[index] != null)
		{
			return pouches[index].item;
		}
		return string.Empty;
	}
	
	public void SetPouchItem(int index, string item)
	{
		if(index < pouches.Count && pouches[index] != null)
		{
			pouches[index].item = item;
		}
	}

	public static void EquipToSlot(EquipmentData data, ItemSlot slot, string item)
	{		
		data.SetSlotItem(slot, item);
	}

	public static void EquipToPouch(EquipmentData data, int index, string item)
	{		
		data.SetPouchItem(index, item);
	}

	public static EquipmentData Copy(EquipmentData data)
	{
		EquipmentData ret = new EquipmentData();
		// Copies by index into the default layout, so slot types come from the new constructor and
		// only item strings are taken from the source.
		for(int i = 0; i < data.slots.Count; ++i)
		{
			ret.slots[i].item = data.slots[i].item;
		}
		for(int i = 0; i < data.pouches.Count; ++i)
		{
			ret.pouches[i].item = data.pouches[i].item;
		}
		return ret;
	}
}

[Serializable]
public class SlotData
{
	[ReadOnly]
	public ItemSlot slotType;
	public string item;

	public SlotData()
	{
	}

	public SlotData(ItemSlot slotType, string item)
	{
		this.slotType = slotType;
		this.item = item;
	}
}

[Serializable]
public class ColorData
{
	public int r;
	public int g;
	public int b;
	public int a;

	public ColorData()
	{
		// Defaults to opaque white.
		r = 255;
		g = 255;
		b = 255;
		a = 255;
	}

	public ColorData(int r, int g, int b, int a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public Color ToColor()
	{
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}

	public static ColorData FromColor(Color c)
	{
		// The cast truncates, e.g. 0.5 maps to 127, and ToColor then gives 127/255, about 0.498.
		return new ColorData((int)(c.r * 255.0f), (int)(c.g * 255.0f), (int)(c.b * 255.0f), (int)(c.a * 255.0f));
	}
}
