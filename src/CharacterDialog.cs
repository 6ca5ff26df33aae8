/*
 * Shows a portrait dialog with a name and text, fading in after an optional delay and out after an
 * optional duration. Portraits come from PNG files in a cache folder under the persistent data
 * path, located by a hash that HeadRenderer supplies. Loaded portraits are kept in a static cache
 * keyed by race and hash, shared by every instance. A click runs the stored callback and hides the
 * dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System.IO;

public class CharacterDialog : MonoBehaviour {

	public int order;

	public Image headShot;
	public Text nameLabel;
	public Text dialogText;

	public Image leaderIcon;

	public GameObject nextIcon;

	private FadeAnim fadeAnim;

	private UnityAction action;

	private static Dictionary<string, Sprite> imageCache = new Dictionary<string, Sprite>();

	void Awake () {
		fadeAnim = GetComponent<FadeAnim> ();
	}

	static Sprite LoadIcon(string hash, string race) {
		Sprite sprite = null;
		// Returns null when the file is missing, leaving the caller to try again.
		if (File.Exists(Application.persistentDataPath + "/cache/" + hash + ".png")) {
			var avatarData = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/cache/" + hash + ".png");
			var t2d = new Texture2D(2, 2, TextureFormat.ARGB32, true);
			t2d.LoadImage(avatarData);
			sprite = Sprite.Create(t2d, new Rect (0, 0, t2d.width, t2d.height), new Vector2(0.5f,0.5f));
			imageCache.Add(race + "/" + hash, sprite);
		}
		return sprite;
	}

	static public IEnumerator GetHead(CharacterData data, UnityAction<Sprite> callback) {
		Sprite sprite = null;
		yield return HeadRenderer.GetHash (data, (string hash) => {
			if (!imageCache.TryGetValue (data.race + "/" + hash, out sprite)) {
				sprite = LoadIcon (hash, data.race);
			}
		});
		// Polls once per fixed update, asking for the hash again, until a sprite is found in the
		// cache or on disk; the callback runs only then.
		while (!sprite) {
			yield return new WaitForFixedUpdate();
			yield return HeadRenderer.GetHash (data, (string hash) => {
				if (!imageCache.TryGetValue (data.race + "/" + hash, out sprite)) {
					sprite = LoadIcon (hash, data.race);
				}
			});
		}
		if (callback != null) {
			callback.Invoke(sprite);
		}
	}

	static public void ClearImageCache() {
		imageCache.Clear ();
	}

	public void Show(Character character, string text, float duration = 0f, float delay = 0f, UnityAction callback = null) {
		Show (character.data, text, duration, delay, callback);
	}

	public void Show(CharacterData data, string text, float duration = 0f, float delay = 0f, UnityAction callback = null) {
		gameObject.SetActive (true);

		headShot.color = Color.white;
		// The portrait stays hidden until GetHead delivers its sprite.
		headShot.enabled = false;
		StartCoroutine (GetHead (data, (Sprite sprite) => {
			headShot.sprite = sprite;
			headShot.enabled = true;
		}));

		nameLabel.text = data.GetName ();
		dialogText.text = text;

		action = callback;

		StartCoroutine (ShowRoutine(delay, duration));

		if (nextIcon) {
			nextIcon.SetActive(false);
			// The next icon appears after one second, and only when a click callback exists.
			if (callback != null) {
				StartCoroutine(ShowNext());
			}
		}
	}

	IEnumerator ShowNext() {
		yield return new WaitForSeconds (1f);
		if (nextIcon) {
			nextIcon.SetActive(true);
		}
	}

	IEnumerator ShowRoutine(float delay, float duration) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		fadeAnim.Show ();
		// A duration of zero or less leaves the dialog up until Hide is called.
		if (duration > 0) {
			yield return new WaitForSeconds(duration);
			fadeAnim.Hide();
		}
	}

	public void Hide () {
		fadeAnim.Hide ();
	}

	public void OnClick() {
		if (action != null) {
			action.Invoke ();
			Hide ();
		}
	}
}
