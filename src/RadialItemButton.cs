/*
 * A pouch button that receives its item index and image from the caller rather than from the
 * tables. Action is fixed to Pouch. A click, when the menu is not animating, sends the same
 * metrics event as RadialButton with UIName Pouch and passes index to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialItemButton : RadialButton
{
    private UnityEngine.Events.UnityAction<int> callback;

    private int index;

    public void Init(RadialMenu menu, int index, Sprite img, UnityEngine.Events.UnityAction<int> callback)
    {
        this.menu = menu;
        Action = RadialActions.Pouch;
        this.callback = callback;
        button.onClick.AddListener(OnClick);
        this.index = index;
        icon.sprite = img;
    }

    private void OnClick()
    {
        if (!menu.Animating && callback != null)
        {
            string eventName = "uiInteraction";
            Dictionary<string, object> eventValue = new Dictionary<string, object>();
            eventValue.Add("UIAction", "Clicked");
            eventValue.Add("UILocation", "Battle");
            eventValue.Add("UIName", "Pouch");
            eventValue.Add("UIType", "RadialButton");
            Metrics.CustomEvent(eventName, eventValue);
            callback(index);
        }
    }
}
