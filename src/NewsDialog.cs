/*
 * Asks the API for news and, when at least one announcement comes back, loads the NewsDialog
 * resource, adds one item per announcement and fades it in. Close hands the same list to the API's
 * ClearNews, fades out and destroys the parent object half a second later. A fetch error creates
 * no dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class NewsDialog : MonoBehaviour {

	public GameObject itemPrefab;
	public GameObject group;

	private AnnounceList newsList;

	private FadeAnim fade;

	void Awake () {
		fade = GetComponent<FadeAnim>();
	}

	
	public static void Show () {
		MordheimApi.Create().FetchNews(OnFetchNews);
	}
	
	static void OnFetchNews (ApiError err, AnnounceList list) {
		if (err != null) {
			return;
		}

		if (list.news.Count > 0) {
			GameObject obj = (GameObject)Instantiate(Resources.Load("NewsDialog"));
			NewsDialog dialog = obj.GetComponentInChildren<NewsDialog>();
			dialog.Open(list);
		}
		
	}

	void Open (AnnounceList list) {
		newsList = list;
		for( int i=0; i<list.news.Count; ++i ) {
			AddItem(list.news[i]);
		}
		fade.Show();
	}

	void AddItem (AnnounceData data) {
		GameObject obj = Instantiate(itemPrefab, group.transform, false);
		NewsItem item = obj.GetComponent<NewsItem>();
		item.Init(data);
		obj.SetActive(true);
	}

	public void Close () {
		MordheimApi.Create().ClearNews(newsList);
		StartCoroutine(DelayedDestroy());
	}

	IEnumerator DelayedDestroy () {
		fade.Hide();
		yield return new WaitForSeconds(0.5f);
		// The parent goes, not just this object, because the dialog sits as a child of the loaded
		// resource.
		Destroy(transform.parent.gameObject);
	}

}
