/*
 * Plays the assigned clip through TrackManager's sound effects, if set.
 */
using UnityEngine;

public class UISound : MonoBehaviour 
{
	public AudioClip clip;

	public void PlaySound()
	{
		if(clip)
		{
			TrackManager.PlaySoundEffect(clip);
		}
	}
}
