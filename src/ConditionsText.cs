/*
 * Shows a list of condition lines in a fading overlay that contains a separate inner text panel
 * the player can toggle. ShowConditions instantiates the prefab from Resources and calls Show,
 * which fades the whole overlay in, joins the lines and fades the panel in. The panel toggles by
 * reading its CanvasGroup alpha: it shows only when fully transparent and hides only when fully
 * opaque, so clicks made during a fade do nothing. Clicks on the text box and on the hint button
 * each log a uiInteraction metric before acting.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class ConditionsText : MonoBehaviour {

	public GameObject textPanel;
	public Text conditionText;

	private CanvasGroup canvasGroup;
	private FadeAnim fadeAnim;

	public static ConditionsText ShowConditions(string[] lines) {
		GameObject text = (GameObject)Instantiate(Resources.Load("Conditions"));
		ConditionsText ct = text.GetComponent<ConditionsText>();
		ct.Show(lines);
		return ct;
	}

	private void Awake() {
		canvasGroup = GetComponent<CanvasGroup>();
		fadeAnim = GetComponent<FadeAnim>();
	}

	public void SetAlpha(float value) {
		canvasGroup.alpha = value;
	}

	public void Show(string[] lines) {
		fadeAnim.Show();
		StringBuilder sb = new StringBuilder();
		// A newline goes only between lines, so {"a","b"} becomes "a\nb" with no trailing break.
		for(int i=0; i<lines.Length; i++) {
			sb.Append(lines[i]);
			if(i<lines.Length-1) {
				sb.Append("\n");
			}
		}
		conditionText.text = sb.ToString();
		ShowTextPanel();
	}

	public void TextBoxClick() {
		Metrics.CustomEvent("uiInteraction", new System.Collections.Generic.Dictionary<string, object>{
		{"UIAction", "Clicked"},
		{"UILocation", "Battle"},
		{"UIName", "Hide"},
		{"UIType", "TextBox"},
		});
		HideTextPanel();
	}

	private void ShowTextPanel() {
		CanvasGroup cg = textPanel.GetComponent<CanvasGroup>();
		if(cg.alpha<=0) {
			FadeAnim fa = textPanel.GetComponent<FadeAnim>();
			fa.Show();
		}
	}

	public void HideTextPanel() {
		CanvasGroup cg = textPanel.GetComponent<CanvasGroup>();
		if(cg.alpha>=1) {
			FadeAnim fa = textPanel.GetComponent<FadeAnim>();
			fa.Hide();
		}
	}

	public void Hide() {
		fadeAnim.Hide();
	}

	public void Recall() {
		CanvasGroup cg = textPanel.GetComponent<CanvasGroup>();
		if(cg.alpha<=0) {
			Metrics.CustomEvent("uiInteraction", new System.Collections.Generic.Dictionary<string, object>{
			{"UIAction", "Clicked"},
			{"UILocation", "Battle"},
			{"UIName", "Show"},
			{"UIType", "HintButton"},
			});
			ShowTextPanel();
		} else {
			Metrics.CustomEvent("uiInteraction", new System.Collections.Generic.Dictionary<string, object>{
			{"UIAction", "Clicked"},
			{"UILocation", "Battle"},
			{"UIName", "Hide"},
			{"UIType", "HintButton"},
			});
			HideTextPanel();
		}
	}
}
