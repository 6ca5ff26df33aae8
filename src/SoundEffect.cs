/*
 * Component that pairs an audio clip with a sound type and a tag list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundEffect : MonoBehaviour {
	public SoundType type;
	public List<string> tags;
	public AudioClip clip;
}
