/*
 * Draws a bar whose fill follows amount every frame and takes its colour from the team colour
 * asset at index order. A marker sits at the rout threshold. Init needs the battle controller's
 * ruleset. The threshold is the ruleset's hpThreshold when hpBasedRout is on, and 0.5 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using AssetBundles;
using System.Collections;

public class StatusBar : MonoBehaviour
{
	public float amount = 1f;
	public int order;

	public Image fill;
	public Image marker;

	public float threshold;

	private Ruleset ruleset;

	public void Init (BattleController battleController)
	{
		ruleset = battleController.GetRuleset();

		StartCoroutine(GetColour());
		UpdateMarkerPosition();
	}

	private IEnumerator GetColour()
	{
		AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync("core", "colours", typeof(TeamColourData));
		if (request == null) {
			Debug.LogError("failed to load team colours");
			yield break;
		}
		while (!request.IsDone()) {
			yield return null;
		}
		TeamColourData data = request.GetAsset<TeamColourData>();
		fill.color = data.colours[order];
	}

	private void UpdateMarkerPosition()
	{
		// Recomputed from the ruleset on every call, so the pivot flip below never stacks across
		// frames.
		threshold = ruleset != null && ruleset.hpBasedRout ? ruleset.hpThreshold : 0.5f;

		if (marker != null && fill != null) {
			
			// have to take into account the pivot
			if (fill.rectTransform.pivot.x != 0f) {
				threshold = 1f - threshold;
			}

			float maxX = fill.rectTransform.sizeDelta.x;
			Vector3 pos = marker.rectTransform.localPosition;
			// Width 200 with pivot 0 and threshold 0.3 gives x = 60. With pivot 1 the threshold
			// becomes 0.7, and x = -200 + 140 = -60.
			pos.x = (maxX * (-1f * fill.rectTransform.pivot.x)) + (maxX * threshold);
			marker.rectTransform.localPosition = pos;
		}
	}

	private void Update ()
	{
		UpdateMarkerPosition();

		if (fill != null)
		{
			fill.fillAmount = amount;
		}
	}

}
