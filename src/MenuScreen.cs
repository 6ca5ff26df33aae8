/*
 * Switches between menu panels. Awake wires each panel's Button to InitPanel when that panel has
 * an OnClickMessage. InitPanel initialises and shows the panel whose name matches and hides the
 * others. It then shows or hides the two candle textures based on the property.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MenuScreen : MonoBehaviour
{
    [SerializeField]
    private List<MenuPanel> panels = new List<MenuPanel>();
    public Texture background;
    private CandleFlicker textureBack, textureCenter;

    private void Awake()
    {
        // The texture objects are found by name.
        textureBack = GameObject.Find("TextureBack").GetComponent<CandleFlicker>();
        textureCenter = GameObject.Find("TextureCenter").GetComponent<CandleFlicker>();

        panels.ForEach(x =>
        {
            OnClickMessage message = x.GetComponent<OnClickMessage>();
            if (message != null)
            {
                Button button = x.GetComponent<Button>();
                button.onClick.AddListener(() => InitPanel(x.name, message.property));
            }
        });
    }

    public void InitPanel(string name, string property)
    {
        foreach (MenuPanel panel in panels)
        {
            // Matching is by GameObject name, so every panel with that name is initialised and
            // activated.
            if (panel.name.Equals(name))
            {
                // Init runs before the panel is activated.
                panel.Init();
                panel.gameObject.SetActive(true);
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }

        if (textureBack && textureCenter)
        {
            // Property values other than "main" and "sub" leave the textures as they are.
            switch (property)
            {
                case "main":
                    textureBack.Show();
                    textureCenter.Show();
                    break;
                case "sub":
                    textureBack.Hide();
                    textureCenter.Hide();
                    break;
            }
        }
    }
}
