/*
 * Hides the label for two seconds after start, then shows a localised hint whose key comes from
 * HintManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LoadingHint : MonoBehaviour
{
    public Text label;

    // Use this for initialization
    IEnumerator Start()
    {
        label.gameObject.SetActive(false);
        yield return new WaitForSeconds(2);
        label.gameObject.SetActive(true);
        label.text = Localisation.GetString(HintManager.GetHintText());
    }
}
