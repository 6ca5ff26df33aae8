/*
 * Sets up one radial menu button for a RadialActions value, using the enum's integer to pick its
 * name and sprite pair from two parallel tables. A click is ignored while the owning menu is
 * animating or when no callback is set; otherwise a uiInteraction metrics event is sent before the
 * callback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialButton : MonoBehaviour
{
    public Image icon;

    protected Button button;

    private UnityEngine.Events.UnityAction callback;

    protected RadialMenu menu;

    /// <summary>
    /// Both tables are indexed by (int)RadialActions, so their order must follow the enum; an
    /// action past the last entry throws.
    /// </summary>
    private static List<string> actionName = new List<string>
    {
        "Skip", "Cancel", "Move",
        "Attack", "Target", "Shoot",
        "Reload", "Pouch", "Magic", "Retreat"
    };

    private static List<string> actionIcon = new List<string>
    {
        "Radial/Skip", "Radial/Cancel", "Radial/Move",
        "Radial/Attack", "Radial/Shoot", "Radial/Shoot",
        "Radial/Reload", "Radial/Item", "Radial/Spell", "Radial/Retreat"
    };

    public RadialActions Action { get; protected set; }

    protected virtual void Awake()
    {
        button = GetComponent<Button>();
    }

    public void Init(RadialMenu menu, RadialActions action, UnityEngine.Events.UnityAction callback)
    {
        this.menu = menu;
        Action = action;
        this.callback = callback;
        // Init adds a listener on every call, so calling it twice on one button makes each click
        // run twice.
        button.onClick.AddListener(OnClick);
        // The button's own image gets the _Off sprite and the icon gets the _On sprite, both
        // loaded from Resources under Images/.
        button.image.sprite = Resources.Load<Sprite>("Images/" + RadialButton.actionIcon[(int)action] + "_Off");
        base.name = RadialButton.actionName[(int)action] + "Button";
        icon.sprite = Resources.Load<Sprite>("Images/" + RadialButton.actionIcon[(int)action] + "_On");
    }

    private void OnClick()
    {
        if (!menu.Animating && callback != null)
        {
            string eventName = "uiInteraction";
            Dictionary<string, object> eventValue = new Dictionary<string, object>();
            eventValue.Add("UIAction", "Clicked");
            eventValue.Add("UILocation", "Battle");
            eventValue.Add("UIName", RadialButton.actionName[(int)Action]);
            eventValue.Add("UIType", "RadialButton");
            Metrics.CustomEvent(eventName, eventValue);
            callback();
        }
    }

    public void Enable(bool value)
    {
        button.interactable = value;
    }
}
