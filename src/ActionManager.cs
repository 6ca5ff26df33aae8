/*
 * Collects the child action buttons into a lookup keyed by action, and shows or hides them from a
 * flag set of available actions. Button presses are forwarded to the local player once SetPlayer
 * has supplied one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ActionManager : MonoBehaviour {
		
	private Dictionary<Actions, ActionButton> actionButtons = new Dictionary<Actions, ActionButton> ();
	private ActionButton cancelButton;

	private LocalPlayer player;

	void Awake () {
		for (int i = 0; i < transform.childCount; ++i) {
			GameObject child = transform.GetChild(i).gameObject;
			ActionButton buttonComp = child.GetComponent<ActionButton>();
			// The child with this name becomes the cancel button. Any other child with an
			// ActionButton is keyed by its action, and a second child with the same action makes
			// Add throw.
			if (child.name == "CancelActionButton"){
				cancelButton = buttonComp;
				cancelButton.SetVisible(false);
			}
			else if (buttonComp != null) {
				actionButtons.Add (buttonComp.action, buttonComp);
				buttonComp.SetVisible (false);
			}
		}
	}

	public void SetPlayer(LocalPlayer player) {
		this.player = player;
	}
	
	void Update () {
	
	}

	public void ClearActions() {
		foreach (var button in actionButtons.Values) {
			button.SetVisible(false);
		}
		cancelButton.SetVisible (false);
	}

	public void ShowEndTurn() {
		actionButtons [Actions.None].SetVisible (true);
	}

	public void ShowCancel(bool value) {
		cancelButton.SetVisible (value);
	}

	public void UpdateActions(Actions actions) {
		// The None button stands for ending the turn and shows only when no action flag is set;
		// for Move | Attack it is hidden while Move and Attack show. Each lookup throws if that
		// button was not found in Awake.
		actionButtons [Actions.None].SetVisible ((actions == Actions.None));
		actionButtons [Actions.Move].SetVisible ((actions & Actions.Move) != 0);
		actionButtons [Actions.Attack].SetVisible ((actions & Actions.Attack) != 0);
		actionButtons [Actions.RangeAttack].SetVisible ((actions & Actions.RangeAttack) != 0);
		actionButtons [Actions.Reload].SetVisible ((actions & Actions.Reload) != 0);
	}

	public void EnableButton(Actions action, bool enable) {
		actionButtons [action].SetEnabled (enable);
	}

	/// <summary>
	/// These methods forward to the player and do nothing until SetPlayer has been called.
	/// </summary>
	public void MoveAction () {
		if (player != null) {
			player.MoveAction();
		}
	}
	public void AttackAction () {
		if (player != null) {
			player.AttackAction();
		}
	}
	public void RangeAction () {
		if (player != null) {
			player.RangeAction();
		}
	}
	public void ReloadAction () {
		if (player != null) {
			player.ReloadAction();
		}
	}
	public void EndTurnAction () {
		if (player != null) {
			player.EndTurn();
		}
	}
	public void CancelAction () {
		if (player != null) {
			player.CancelAction();
		}
	}
}
