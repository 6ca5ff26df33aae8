/*
 * Plays the end-of-battle result sequence. The win or lose banner scales in, the result text fades
 * in, the shard group appears and shards are stamped one at a time, and then the continue button
 * appears. Show hides every element, stores the shard count and the continue callback, removes any
 * instruction text and starts AnimateResult. Continue invokes the stored callback. The object
 * deactivates itself in Awake, so it stays hidden until Show activates it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;

public class GameResultDisplay : MonoBehaviour {

	public GameObject winText;
	public GameObject loseText;
	public Text resultText;
	public GameObject continueButton;
	public CanvasGroup shardGroup;
	public Text shardCount;
	public GameObject shardStamp;

	private GameObject activeText;
	private AudioSource audioSource;

	private UnityAction continueAction;
	private int shards=0;

	private void Awake() {
		gameObject.SetActive(false);
		audioSource = GetComponent<AudioSource>();
	}

	public void Show(bool won, int shards, string result, UnityAction callback) {
		this.shards = shards;
		this.continueAction = callback;
		gameObject.SetActive(true);
		winText.SetActive(false);
		loseText.SetActive(false);
		continueButton.SetActive(false);
		shardGroup.alpha = 0;
		activeText = (won ? winText : loseText);
		if(resultText!=null) {
			resultText.gameObject.SetActive(false);
			resultText.text = result;
		}
		InstructionText.Remove();
		StartCoroutine(AnimateResult());
	}

	private IEnumerator AnimateResult() {
		resultText.gameObject.SetActive(true);
		// The text's authored alpha is saved before it is zeroed, so the later fade returns to
		// that value.
		float alpha = resultText.color.a;
		resultText.color = new Color(resultText.color.r, resultText.color.g, resultText.color.b, 0);
		activeText.SetActive(true);
		activeText.transform.localScale = Vector3.zero;
		audioSource.Play();
		
		yield return new WaitForSeconds(0.25f);
		EventManager.Trigger("ResetBattleMusic");

		// t advances by 8 per second, so the banner grows from zero to full scale in about 0.125
		// seconds.
		for(float t=0; t<1; t+=Time.deltaTime/(1f/8f)) {
			float val = Mathf.Lerp(0f, 1f, t);
			activeText.transform.localScale = new Vector3(val, val, val);
			yield return null;
		}
		activeText.transform.localScale = Vector3.one;

		yield return new WaitForSeconds(0.5f);

		yield return Fade.FadeText(resultText, alpha, 0.5f);
		yield return Fade.FadeCanvasGroup(shardGroup, 1f, 0.5f);

		shardStamp.SetActive(true);
		Stamp stamp = shardStamp.GetComponent<Stamp>();
		for(int i=0; i<shards; i++) {
			yield return stamp.Animate();
			shardCount.text = (i+1).ToString();
		}

		continueButton.SetActive(true);
	}

	public void Continue() {
		if(continueAction!=null) {
			continueAction();
		}
	}
}
