/*
 * Keeps battle music across scene loads, starts every child AudioSource, and switches mixer
 * snapshots as battle events arrive. The spotted, attack and panic transitions each fire once
 * until ResetBattleMusic returns to the base snapshot and clears the flags. RemoveBattleMusic
 * unsubscribes every handler after two seconds and then destroys the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.Events;

public class BattleMusic : MonoBehaviour 
{
	public AudioMixer mixer;

	/// <summary>
	/// Latches that stop repeated events from restarting a transition; only Base clears them.
	/// </summary>
	private bool spottedTriggered;
	private bool attackedTriggered;
	private bool panicTriggered;

	void Awake () 
	{
		DontDestroyOnLoad(gameObject);
	}

	void Start () 
	{
		var sources = GetComponentsInChildren<AudioSource>();

		for (int i = 0; i < sources.Length; i++) 
		{
			sources[i].Play();
		}

		var snapShot = mixer.FindSnapshot("BattleBase");

		snapShot.TransitionTo(2);

		EventManager.Subscribe("ResetBattleMusic", Base);
		EventManager.Subscribe("EnemySpotted", TriggerSpotted);
		EventManager.Subscribe("FirstAttack", TriggerAttack);
		EventManager.Subscribe("RoutLevel", TriggerPanic);
		EventManager.Subscribe("RemoveBattleMusic", Cleanup);
	}

	private void Cleanup()
	{
		StartCoroutine(StartCleanup());
	}

	/// <summary>
	/// Handlers stay subscribed during the two-second wait, so events arriving then still switch
	/// snapshots.
	/// </summary>
	private IEnumerator StartCleanup()
	{
		yield return new WaitForSeconds(2);

		EventManager.Unsubscribe("ResetBattleMusic", Base);
		EventManager.Unsubscribe("EnemySpotted", TriggerSpotted);
		EventManager.Unsubscribe("FirstAttack", TriggerAttack);
		EventManager.Unsubscribe("RoutLevel", TriggerPanic);
		EventManager.Unsubscribe("RemoveBattleMusic", Cleanup);

		Destroy(gameObject);
	}

	public void Base()
	{
		var snapShot = mixer.FindSnapshot("BattleBase");

		snapShot.TransitionTo(2);

		spottedTriggered = false;
		attackedTriggered = false;
		panicTriggered = false;
	}

	public void TriggerSpotted()
	{
		if(!spottedTriggered)
		{
			var snapShot = mixer.FindSnapshot("BattleSpotted");

			// Zero makes the switch instant, while panic blends over one second and base over two.
			snapShot.TransitionTo(0.0f);

			spottedTriggered = true;
		}
	}

	public void TriggerAttack()
	{
		if(!attackedTriggered)
		{
			var snapShot = mixer.FindSnapshot("BattleAttack");
			
			snapShot.TransitionTo(0.0f);
			
			attackedTriggered = true;
		}
	}

	public void TriggerPanic()
	{
		if(!panicTriggered)
		{
			var snapShot = mixer.FindSnapshot("BattlePanic");
			
			snapShot.TransitionTo(1);
			
			panicTriggered = true;
		}
	}
}
