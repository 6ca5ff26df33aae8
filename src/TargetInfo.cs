/*
 * Tracks the targeted Character and drives the scene's HitDisplay, found by name at Awake. Setting
 * a target selects it and moves the hit display to its position; clearing deselects it and hides
 * the display.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetInfo : MonoBehaviour {

	public DisplayUI shootDisplay;
	public DisplayUI objectiveDisplay;

	private Character currentTarget;

	private List<DisplayUI> icons;

	private HitDisplay hitDisplay;

	void Awake () {
		icons = new List<DisplayUI>();
		// GameObject.Find sees only active objects. If none is named HitDisplay, hitDisplay stays
		// null, and ClearTarget, SetTarget and the hit-chance calls would throw.
		GameObject hit = GameObject.Find("HitDisplay");
		if (hit != null) {
			hitDisplay = hit.GetComponent<HitDisplay>();
		}
		objectiveDisplay.gameObject.SetActive(false);
	}

	public void ClearAll () {
		ClearTarget();
		ClearShootIcons();
	}

	public void ClearTarget () {
		if (currentTarget != null) {
			currentTarget.Select(false);
			currentTarget = null;
		}

		// Hidden even when no target was set.
		hitDisplay.Hide();
	}

	public void SetTarget (Character target) {
		currentTarget = target;

		// move marker
		Vector3 pos = currentTarget.position;
		currentTarget.Select(true, true);

		hitDisplay.position = new Vector3(pos.x, pos.y, pos.z);
	}

	public void ShowHitChance (int chance) {
		hitDisplay.ShowHitChance(chance);
	}

	public void ShowRangeHitChance (int chance) {
		hitDisplay.ShowRangeHitChance(chance);
	}

	public void AddShootIcon (LocalPlayer player, Vector3 position) {
	}

	/// <summary>
	/// Icons are deactivated, not removed, so the list keeps them.
	/// </summary>
	public void ClearShootIcons () {
		for(int i=0; i<icons.Count; ++i) {
			icons[i].gameObject.SetActive(false);
		}
	}

	public void ShowObjective (LocalPlayer player)
	{
	}

	public void HideObjective (LocalPlayer player)
	{
	}
}
