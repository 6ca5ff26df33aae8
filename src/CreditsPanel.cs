/*
 * Loads the credits text asset from the core bundle and turns each line into a header, subheader
 * or plain label under the group. It then scrolls the group up from below into its original
 * position over displayTime seconds. A line whose first word is "#" or "##" becomes a header or
 * subheader, and its text is localised when it starts with "t.". The group's height is read only
 * after waiting for the end of the frame that created the labels.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : MenuPanel
{
	public GameObject group;
	public GameObject headerPrefab;
	public GameObject subheaderPrefab;
	public GameObject linePrefab;
	public FadeAnim fade;
	public float displayTime = 30.0f;

    public override void Init()
    {
		base.Init();
		StartCoroutine(LoadCredits());
    }

	IEnumerator LoadCredits()
	{
		var operation = AssetBundles.AssetBundleManager.LoadAssetAsync("core", "credits", typeof(TextAsset));
		if (operation == null)
		{
			Debug.LogError("could not load credits asset from core bundle");
			yield break;
		}

		while (!operation.IsDone())
		{
			yield return null;
		}

		var text = operation.GetAsset<TextAsset>();

		// Splits on any line ending, so an asset saved on another platform still gives its lines.
		var lines = text.text.Split(new string[]{"\r\n", "\n", "\r"}, 0);
		for (int i = 0; i < lines.Length; ++i)
		{
			GameObject label = null;
			string[] words = lines[i].Split(new char[]{' '});
			// words[0] is the text before the first space: "# Cast" gives "#", and Substring(2)
			// leaves "Cast"; "## Art" uses Substring(3) to leave "Art".
			if (words[0] == "#")
			{
				label = Instantiate(headerPrefab, group.transform, false);
				string headerText = lines[i].Substring(2);
				if (headerText.Substring(0, 2) == "t.")
				{
					headerText = Localisation.GetString(headerText);
				}
				label.GetComponent<Text>().text = headerText;
			}
			else if (words[0] == "##")
			{
				label = Instantiate(subheaderPrefab, group.transform, false);
				string subheaderText = lines[i].Substring(3);
				if (subheaderText.Substring(0, 2) == "t.")
				{
					subheaderText = Localisation.GetString(subheaderText);
				}
				label.GetComponent<Text>().text = subheaderText;
			}
			else
			{
				label = Instantiate(linePrefab, group.transform, false);
				label.GetComponent<Text>().text = lines[i];
			}

			label.SetActive(true);
		}

		yield return new WaitForEndOfFrame();

		var rectTransform = group.GetComponent<RectTransform>();

		float origin = rectTransform.anchoredPosition.y;
		// The group starts at minus its own height, e.g. a height of 2000 places it at -2000, then
		// it moves back to the saved origin.
		rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, (-rectTransform.rect.height));

		fade.Show();
		yield return ScrollCredits(rectTransform.anchoredPosition.y, origin, displayTime);
	}

	IEnumerator ScrollCredits(float start, float end, float time)
	{
		var rectTransform = group.GetComponent<RectTransform>();

        // t rises by deltaTime/time each frame: at 60 fps over 30 s that is about 0.00056 per
        // frame. The loop stops before t reaches 1, so the final line snaps the group to the end
        // position.
        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime/time)
        {
            float y = Mathf.Lerp(start, end, t);
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
            yield return null;
        }

        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, end);
	}
}
