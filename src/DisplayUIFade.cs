/*
 * Spawns an icon on the Overlay canvas that floats upward from a point above this object while
 * fading out, then destroys both the icon and this object. Init instantiates iconPrefab only once.
 * Each OnEnable resets the rise and the alpha and applies the stored text before showing the icon,
 * so SetText only shows up if it is called before the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayUIFade : MonoBehaviour {

	private float delta = 0f;
	private float alphaDelta = 1f;
	private Canvas canvas;

	public float offset = 3f;
	public float speed = 1f;
	public float fadeSpeed = 1f;
	public GameObject iconPrefab;
	private GameObject icon;
	public Graphic iconGraphic;
	private string text = string.Empty;
	public FinishedDelegate finishedCallback;
	private bool initialised = false;

	public bool fade = true;

	private void Start() {
	}

	private void Init() {
		if(!initialised) {
			GameObject overlayUI = GameObject.FindGameObjectWithTag("Overlay");
			canvas = overlayUI.GetComponent<Canvas>();
			icon = Instantiate(iconPrefab);
			icon.transform.SetParent(canvas.transform, false);
			Vector3 pos = new Vector3(transform.position.x, transform.position.y + offset, transform.position.z);
			Vector3 screenPoint = Camera.main.WorldToScreenPoint(pos);
			icon.transform.position = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z);
			iconGraphic = icon.GetComponent<Graphic>();
			initialised = true;
		}
	}

	private void OnEnable() {
		Init();
		delta = 0;
		alphaDelta = 1f;
		if(iconGraphic.GetType()==typeof(Text)) {
			Text t = (Text)iconGraphic;
			t.text = text;
		}
		icon.SetActive(true);
	}

	private void Update() {
		if(fade) {
			// The icon rises by speed world units per second and loses fadeSpeed alpha per second,
			// so with fadeSpeed 1 it is gone after about one second.
			delta += Time.deltaTime * speed;
			alphaDelta -= Time.deltaTime * fadeSpeed;
			// Clamping at 0 lets the exact equality test below fire.
			alphaDelta = Mathf.Max(0, alphaDelta);
			Vector3 pos = new Vector3(transform.position.x, transform.position.y + (offset + delta), transform.position.z);
			Vector3 screenPoint = Camera.main.WorldToScreenPoint(pos);
			icon.transform.position = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z);
			if(iconGraphic!=null) {
				Color c = iconGraphic.color;
				c.a = alphaDelta;
				iconGraphic.color = c;
			}
			if(alphaDelta == 0) {
				if(finishedCallback!=null) {
					finishedCallback();
				}
				Destroy(icon);
				Destroy(this.gameObject);
			}
		}
	}

	public void SetText(string text) {
		this.text = text;
	}
}
