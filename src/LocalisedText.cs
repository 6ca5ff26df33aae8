/*
 * Fills the attached Text from the localisation table, using id and optional parameters. It
 * registers with Localisation on Start and unregisters on destroy, which is how its text can be
 * refreshed later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Text))]
public class LocalisedText : MonoBehaviour
{
    private Text textComponent;
    [SerializeField]
    protected string id;
    private Dictionary<string, object> parameters;

    public string Tag
    {
        get { return id;  }
        // Setting Tag before Awake changes only id, because UpdateText needs textComponent. Start
        // then applies the text.
        set { id = value; UpdateText(); }
    }

	void Awake()
    {
        textComponent = GetComponent<Text>();
    }
	
	void Start()
    {
        Localisation.AddReference(this);

        UpdateText();
    }

    void OnDestroy()
    {
        Localisation.RemoveReference(this);
    }

    public void SetParameters(Dictionary<string, object> values)
    {
        parameters = values;
    }

    public void UpdateText()
    {
        if (textComponent != null)
        {
            string text = Localisation.GetString(id, parameters);
            // A null or empty lookup leaves whatever text was already there.
            if (!string.IsNullOrEmpty(text))
            {
                textComponent.text = text;
            }
        }
    }
}
