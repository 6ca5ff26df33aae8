using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Event manager for enabled a loosely coupled interaction between units of the game. This class yields a centralized
/// place for objects to send and receive events without the need to have
/// a direct relation between the two object.
/// </summary>
public class EventManager : MonoBehaviour
{
		#region Singleton

		private static EventManager instance;

		#endregion

		#region Atributes

		private Dictionary<string, List<UnityAction>> events = new Dictionary<string, List<UnityAction>> ();

		#endregion

		#region Methods

		private void Awake ()
		{
				// First instance wins and survives scene loads; any later copy is destroyed at
				// once.
				if (!instance) {
						instance = this;
						DontDestroyOnLoad (this.gameObject);
				} else {
						DestroyImmediate (this.gameObject);
				}
		}

		/// <summary>
		/// Registers an Event with a key.
		/// </summary>
		/// <param name="key">Key to access the Event</param>
		public static void Register (string key)
		{
				// Does nothing before an instance exists, and registering the same key twice is
				// ignored.
				if (instance && !instance.events.ContainsKey (key)) {
						instance.events.Add (key, new List<UnityAction> ());
				}
		}

		/// <summary>
		/// Subscribe the specified key and to an action.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="action">Action.</param>
		public static void Subscribe (string key, UnityAction action)
		{
				List<UnityAction> eventActions = null;
				if (instance) {
						// Subscribing creates the key if needed, so calling Register first is
						// optional.
						if (!instance.events.TryGetValue (key, out eventActions)) {
								// create event
								eventActions = new List<UnityAction> ();
								instance.events.Add (key, eventActions);
						}

						// Duplicates are not checked, so subscribing twice makes the action run
						// twice per Trigger.
						eventActions.Add (action);
				}
		}

		/// <summary>
		/// Unsubscribe to an action under an key event.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="action">Action.</param>
		public static void Unsubscribe (string key, UnityAction action)
		{
				List<UnityAction> eventActions = null;

				if (instance && instance.events.TryGetValue (key, out eventActions)) {
						// Removes only one occurrence, matching the duplicate-allowing Subscribe.
						eventActions.Remove (action);
				}
		}

		/// <summary>
		/// Triggers the event with the specified key.
		/// </summary>
		/// <param name="key">Key of the event</param>
		public static void Trigger (string key)
		{
				List<UnityAction> eventActions = null;
				if (instance && instance.events.TryGetValue (key, out eventActions)) {
						// Handlers run from a copy, so one may subscribe or unsubscribe this key.
						foreach (UnityAction action in eventActions.ToArray ()) {
								action.Invoke ();
						}
				}
		}

		#endregion
}
