/*
 * Keeps one persistent music manager. The first instance applies saved volumes, subscribes to the
 * menu events and survives scene loads, while any later copy destroys itself. The menu theme plays
 * once, then a looping track follows. Sound effects go to whichever AudioSource on the sfx object
 * is idle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;

public class TrackManager : MonoBehaviour 
{
	private static TrackManager instance;
	private AudioSource audioSource;

	public AudioMixer mixer;
	public AudioClip[] tracks;
	public AudioClip[] ambience;
	public GameObject sfx;

	private bool themePlayed;

	void Awake () 
	{
		if(!instance)
		{
            // Stored mixer values default to -20 for music and -5 for effects.
            mixer.SetFloat("musicVol", PlayerPrefs.GetFloat("musicVol", -20));
            mixer.SetFloat("sfxVol", PlayerPrefs.GetFloat("sfxVol", -5));

			instance = this;
			audioSource = GetComponent<AudioSource>();
			Register();

			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	private void Register()
	{
		EventManager.Subscribe("PlayMenu", PlayMenuTrack);
		EventManager.Subscribe("StopMenu", StopMenuTrack);
	}

	public static void PlaySoundEffect( AudioClip clip )
	{
		if(instance)
		{
			instance.PlaySFX( clip );
		}
	}

	private void PlaySFX(AudioClip clip)
	{
        if (sfx)
        {
            AudioSource[] sources = sfx.GetComponents<AudioSource>();

            // Uses the first idle source; when all are busy, the clip is not played.
            for (int i = 0; i < sources.Length; i++)
            {
                if (!sources[i].isPlaying)
                {
                    sources[i].clip = clip;
                    sources[i].Play();
                    
                    break;
                }
            }
        }
	}

	private void PlayTrack(AudioClip clip)
	{
        if (audioSource)
        {
            audioSource.clip = clip;
            audioSource.Play();
        }
	}

	public void PlayMenuTrack()
	{
		if(!audioSource.isPlaying)
		{
			mixer.FindSnapshot("Menu").TransitionTo(2);

			if(!themePlayed)
			{
				PlayTrack(tracks[0]);
				
				StartCoroutine(PlayNext());
				
				themePlayed = true;
			}
			else
			{
				// Later calls choose from RandomUtil.Range(1, tracks.Length) and loop that track,
				// unlike the theme.
				int track = RandomUtil.Range(1, tracks.Length);
				
				PlayTrack( tracks[track] );
				
				audioSource.loop = true;
			}
		}
	}

	private IEnumerator PlayNext()
	{
		yield return new WaitForSeconds(tracks[0].length);
		
		while(audioSource.isPlaying)
		{
			yield return null;
		}
		
		PlayMenuTrack();
	}

	public void StopMenuTrack()
	{
		// Cancels a pending PlayNext so the menu music does not restart after the stop.
		StopAllCoroutines();

		StartCoroutine(StopMenuTrackRoutine());
	}
	
	private IEnumerator StopMenuTrackRoutine()
	{
		yield return new WaitForSeconds(2);

		audioSource.Stop();
	}

	private IEnumerator FadeOutMenuTrack()
	{
		float t = 0;

		// t grows by half the frame time, so the loop ends after about two seconds while each step
		// lerps the volume further toward zero.
		while(t < 1)
		{
			audioSource.volume = Mathf.Lerp(audioSource.volume, 0, t);
			
			yield return null;

			t += Time.deltaTime / 2;
		}

		audioSource.Stop();
	}
}
