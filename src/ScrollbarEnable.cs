/*
 * Shows the scrollbar only while the content is taller than its container; the check runs on
 * resize and takes effect in the next Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarEnable : MonoBehaviour {

	public RectTransform container;
	public RectTransform content;

	public Scrollbar scrollbar;

	private bool enableScrollbar;

	
	void Update () {
		if (enableScrollbar != scrollbar.gameObject.activeSelf) {
			scrollbar.gameObject.SetActive(enableScrollbar);
		}
	}

	void OnRectTransformDimensionsChange () {
		enableScrollbar = container.rect.height < content.rect.height;
	}
}
