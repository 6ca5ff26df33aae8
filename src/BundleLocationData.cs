/*
 * Asset holding one serialised list of strings named streaming, edited through the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[CreateAssetMenu(fileName="bundlelocations", menuName="Core/Bundle Location", order=5)]
public class BundleLocationData : ScriptableObject {
	public List<string> streaming;
}
