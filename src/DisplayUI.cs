/*
 * Keeps an icon on the Overlay canvas tracking a point offset above this object, clamped so the
 * whole icon stays inside the overlay's bounds. Init runs once, on the first OnEnable. It
 * instantiates iconPrefab under the Overlay-tagged object, passes the world point to any
 * DirectionMarker inside it and finds the first Graphic. Enabling and disabling this component
 * shows and hides the icon. If that Graphic is a Text, it displays the string given to SetText.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayUI : MonoBehaviour {

	private Overlay overlay;
	public GameObject iconPrefab;
	private GameObject icon;
	[HideInInspector] public Graphic iconGraphic;
	private bool initialised = false;
	private string text = "BLOB";
	private float width = -1f;
	private float height = -1f;

	public float offset = 3f;

	private void Start() {
	}

	private void Init() {
		if(!initialised) {
		    GameObject overlayUI = GameObject.FindGameObjectWithTag("Overlay");
            overlay = overlayUI.GetComponent<Overlay>();
            icon = Instantiate(iconPrefab);
            icon.transform.SetParent(overlayUI.transform, false);
		    Vector3 pos = new Vector3(transform.position.x, transform.position.y + offset, transform.position.z);
			DirectionMarker marker = icon.GetComponentInChildren<DirectionMarker>();
			if(marker!=null) {
				marker.Init(pos);
			}
		    Vector3 screenPoint = Camera.main.WorldToScreenPoint(pos);
		    icon.transform.position = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z);
			iconGraphic = icon.GetComponent<Graphic>();
			if(iconGraphic==null) {
				iconGraphic = icon.GetComponentInChildren<Graphic>();
			}
			initialised = true;
		}
	}

	private void OnEnable() {
		Init();
		if(iconGraphic.GetType()==typeof(Text)) {
			Text t = (Text)iconGraphic;
			t.text = text;
		}
		icon.SetActive(true);
	}

	private void OnDisable() {
		if(icon!=null) {
			icon.SetActive(false);
		}
	}

	private void Update() {
		UpdateDimensions();
	    Vector3 pos = new Vector3(transform.position.x, transform.position.y + offset, transform.position.z);
	    Vector3 screenPoint = Camera.main.WorldToScreenPoint(pos);

	    Vector2 min = overlay.GetMin();
	    Vector2 max = overlay.GetMax();
	    // Half the icon's size is kept from each edge: with min.x 0, max.x 800 and width 100, the
	    // centre x is clamped to 50..750.
	    screenPoint.x = Mathf.Clamp(screenPoint.x, min.x + (width * 0.5f), max.x - (width * 0.5f));
	    screenPoint.y = Mathf.Clamp(screenPoint.y, min.y + (height * 0.5f), max.y - (height * 0.5f));
	    icon.transform.position = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z);
	}

	private void UpdateDimensions() {
		// A value of -1 means the size has not been measured yet, so the corners are read once, on
		// the first Update, and then cached.
		if(width==-1 || height==-1) {
			Vector3[] corners = new Vector3[4];
			iconGraphic.rectTransform.GetWorldCorners(corners);
			width = corners[2].x-corners[0].x;
			height = corners[2].y-corners[0].y;
		}
	}

	public void SetText(string text) {
		this.text = text;
		if(iconGraphic!=null && iconGraphic.GetType()==typeof(Text)) {
			Text t = (Text)iconGraphic;
			t.text = text;
		}		
	}
}
