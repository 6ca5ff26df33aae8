/*
 * Writes one stat figure into a label as an optional prefix, an optional ": ", the value plus its
 * modifier and an optional "%", coloured by the modifier's sign, and toggles a glow through its
 * fade animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatItem : MonoBehaviour {

    public string prefix;
    public bool percentage;
    public bool separator;

    public Text label;

    public GameObject glow;

    public Color neutral;
    public Color positive;
    public Color negative;

	// Use this for initialization
	private void Awake ()
    {
        label.text = string.Empty;
	}

    private void Start()
    {
    }
    //----------------------------------------------------------------------
    public void Apply( int value, int mod = 0 )
    {
        label.text = prefix;

        if ( separator )
        {
            label.text += ": ";
        }

        // The sum is computed before it is appended: value 5, mod 2, prefix "Str" with the
        // separator on and no percentage gives "Str: 7" in the positive colour.
        label.text += value + mod;

        if ( percentage )
        {
            label.text += "%";
        }

        label.color = ( mod > 0 ) ? positive : ( mod < 0 ? negative : neutral );
    }
    //----------------------------------------------------------------------
    public void ShowHighlight( bool value )
    {
        FadeAnim fade = glow.GetComponent<FadeAnim>();

        // If the glow has no FadeAnim, nothing happens.
        if ( fade )
        {
            if ( value )
            {
                fade.Show();
            }
            else
            {
                fade.Hide();
            }
        }
    }
    //----------------------------------------------------------------------
}
