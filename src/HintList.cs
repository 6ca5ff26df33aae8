/*
 * Asset holding tutorial hints, each with an id, text and a display-on-load flag that defaults to
 * true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[Serializable]
public class TutorialHint {
	public string id;
	public string text;
	public bool displayOnLoad = true;
}

[CreateAssetMenu(fileName="hintlist", menuName="Core/Hint List", order=5)]
public class HintList : ScriptableObject {
	public List<TutorialHint> hints;

	/// <summary>
	/// Returns the first hint whose id matches, or null when none does.
	/// </summary>
	public TutorialHint GetHint(string id) {
		return hints.Find(x => x.id == id);
	}
}
