/*
 * Plays a short pop effect on a UI icon anchored to a world position, using named iTween value
 * tweens. Show stops any earlier tweens with those names and starts four again. The point rises 5
 * units over 0.25 seconds and the scale springs from 0 to 1. After 0.25 seconds the icon grows
 * toward 2 and fades out. iTween calls UpdatePosition, UpdateScale and UpdateColor by name, so
 * those method names must match the onupdate strings.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiddenOverlayEffect : MonoBehaviour {

    public Vector3 position;
    public Image icon;
    private Color iconColor;

	/// <summary>
	/// The icon's starting colour is saved so each Show restores it before fading.
	/// </summary>
	private void Start() {
		icon.gameObject.SetActive(false);
		iconColor = icon.color;
	}

	public void Show(Vector3 position) {
		float delay = 0f;
		this.position = position;
		transform.localScale = Vector3.zero;
		icon.gameObject.SetActive(true);
		icon.color = iconColor;
		iTween.StopByName(gameObject, "hidden_move");
		iTween.StopByName(gameObject, "hidden_scale_1");
		iTween.StopByName(gameObject, "hidden_scale_2");
		iTween.StopByName(gameObject, "hidden_fade");
		iTween.ValueTo(gameObject, iTween.Hash("name", "hidden_move", "from", position, "to", new Vector3(position.x, position.y + 5, position.z), "time", 0.25f, "delay", delay, "easetype", iTween.EaseType.easeOutCubic, "onupdate", "UpdatePosition", "onupdatetarget", gameObject));
		iTween.ValueTo(gameObject, iTween.Hash("name", "hidden_scale_1", "from", Vector3.zero, "to", Vector3.one, "time", 0.125f, "delay", delay, "easetype", iTween.EaseType.spring, "onupdate", "UpdateScale", "onupdatetarget", gameObject));
		iTween.ValueTo(gameObject, iTween.Hash("name", "hidden_scale_2", "from", Vector3.one, "to", new Vector3(2, 2, 2), "speed", 1f, "delay", delay + 0.25f, "onupdate", "UpdateScale", "onupdatetarget", gameObject));
		iTween.ValueTo(gameObject, iTween.Hash("name", "hidden_fade", "from", icon.color, "to", new Color(icon.color.r, icon.color.g, icon.color.b, 0f), "speed", 0.5f, "delay", delay+0.25f, "easetype", iTween.EaseType.easeInCubic, "onupdate", "UpdateColor", "onupdatetarget", gameObject));
	}

	public void UpdateColor(Color c) {
		icon.color = c;
	}

	public void UpdatePosition(Vector3 pos) {
		position = pos;
	}

	public void UpdateScale(Vector3 scale) {
		transform.localScale = scale;
	}

	/// <summary>
	/// The world point is projected to the screen every frame, so the icon follows camera moves
	/// while it is visible.
	/// </summary>
	private void Update() {
		if(icon.gameObject.activeSelf) {
			Vector3 screenPoint = Camera.main.WorldToScreenPoint(position);
			transform.position = new Vector3(screenPoint.x, screenPoint.y, screenPoint.z);
		}
	}
}
