/*
 * Shows a frame-rate readout on a canvas spawned from the FPSCanvas resource, only on alpha or
 * beta channels and only once per run. Update averages per-frame rates over updateInterval
 * seconds, then writes the average with a colour band.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour {
	public float updateInterval = 0.5f;

	private float accum = 0; 
	private int frames = 0;
	private float timeleft;
	private Text text;
	private Button button;

	private bool active = false;

	private static GameObject instance;

	public static void SetButtonActive(bool value) {
		if (instance) {
			instance.GetComponentInChildren<HUDFPS> ().button.interactable = value;
		}
	}

	public static void ShowFPS() {
		if (instance) {
			return;
		}

		// An empty channel counts as alpha.
		string channel = !string.IsNullOrEmpty(CurrentBundleVersion.channel) ? CurrentBundleVersion.channel : "alpha";
		if (!(channel == "alpha" || channel == "beta")) {
			return;
		}

		instance = Instantiate<GameObject>(Resources.Load<GameObject>("FPSCanvas"));
		DontDestroyOnLoad (instance);
	}

	// Use this for initialization
	void Start () {
		text = GetComponentInChildren<Text>();
		button = GetComponent<Button> ();

		timeleft = updateInterval;
	}

	void Update()
	{
		timeleft -= Time.deltaTime;
		// Each frame adds its instantaneous rate scaled by timeScale; e.g. at timeScale 1, 25
		// frames of 0.02 s add 1250, averaging 50 FPS, shown green (below 10 red, below 30
		// yellow).
		accum += Time.timeScale / Time.deltaTime;
		++frames;
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0f )
		{
			// display two fractional digits (f2 format)
			float fps = accum / frames;
			text.text = System.String.Format("{0:F2} FPS",fps);
			
			if(fps < 10)
				text.color = Color.red;
			else 
				if(fps < 30)
					text.color = Color.yellow;
			else
				text.color =  Color.green;
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}

	public void Show() {
		var go = GameObject.Find ("Reporter");
		if (go) {
			var reporter = go.GetComponent<Reporter> ();
			if (!reporter.show) {
				reporter.doShow ();
			}
		}
	}
}
