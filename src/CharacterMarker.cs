/*
 * Creates a marker on the HighlightCanvas and an overlay on the OverlayCanvas for a character, and
 * keeps both at its position while they are active. Init sets the health on the displays found in
 * them. It then loads team colours from the asset bundle to tint those displays and an optional
 * particle effect, which turns on with the highlight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;

public class CharacterMarker : MonoBehaviour {

	public GameObject markerPrefab;
	public GameObject overlayPrefab;
	public GameObject particlePrefab;

	private Character character;
	private GameObject marker;
	private GameObject overlay;
	private CharacterHighlight highlight;
	private List<HealthDisplay> healthDisplays = new List<HealthDisplay>();
	private GameObject particleEffect;

	void Awake () {
		var highlightCanvas = GameObject.Find("HighlightCanvas");
		var overlayCanvas = GameObject.Find("OverlayCanvas");
		
		marker = Instantiate(markerPrefab);
		marker.transform.SetParent(highlightCanvas.transform, false);
		// Only displays that are actually found are kept, so Init, GetColour and Refresh loop over
		// zero, one or two entries.
		AddHealthDisplay(marker);

		highlight = marker.GetComponentInChildren<CharacterHighlight>(true);
		
		overlay = Instantiate(overlayPrefab);
		overlay.transform.SetParent(overlayCanvas.transform, false);
		AddHealthDisplay(overlay);

		if (particlePrefab) {
			particleEffect = Instantiate(particlePrefab, transform, false);
			particleEffect.SetActive(false);
		}
	}

	void AddHealthDisplay(GameObject obj) {
		HealthDisplay display = obj.GetComponentInChildren<HealthDisplay>();
		if (display) {
			healthDisplays.Add(display);
		}
	}

	public void Init(Character character, int team) {
		this.character = character;
		for (int i = 0; i < healthDisplays.Count; ++i) {
			healthDisplays[i].SetAmount(character.GetHealth());
		}

		StartCoroutine(GetColour(team));
	}

	IEnumerator GetColour(int team) {
		var operation = AssetBundleManager.LoadAssetAsync("core", "colours", typeof(TeamColourData));
		// A null operation logs an error and leaves the displays untinted.
		if (operation == null)
		{
			Debug.LogError("failed to load team colours");
			yield break;
		}
		while (!operation.IsDone()) {
			yield return null;
		}
		var data = operation.GetAsset<TeamColourData>();
		for (int i = 0; i < healthDisplays.Count; ++i) {
			// The team number indexes the colour list directly, so team 1 takes the second colour.
			healthDisplays[i].SetColor(data.colours[team]);
		}
		if (!particleEffect) {
			yield break;
		}
		var systems = particleEffect.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < systems.Length; ++i) {
			// The main module is a struct handle, and setting startColor through it updates the
			// particle system.
			var main = systems[i].main;
			main.startColor = data.colours[team];
		}
	}

	void Update () {
		// Positions are copied only while each object is active and Init has set a character.
		if (character && marker.activeSelf) {
			marker.transform.position = character.position;
		}

		if (character && overlay.activeSelf) {
			overlay.transform.position = character.position;
		}
	}

	public void Refresh () {
		for (int i = 0; i < healthDisplays.Count; ++i) {
			healthDisplays[i].Refresh(character.GetHealth());
		}
	}

	public void Show () {
		marker.SetActive(true);
		overlay.SetActive(true);
	}

	public void Hide () {
		marker.SetActive(false);
		overlay.SetActive(false);
		if (particleEffect) {
			particleEffect.SetActive(false);
		}
	}

	public void ShowHighlight(bool value, bool enemy) {
		highlight.SetVisible(value, enemy);
		if (particleEffect) {
			particleEffect.SetActive(value);
		}
	}

}
