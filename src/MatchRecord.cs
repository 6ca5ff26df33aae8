/*
 * Serializable record of a match: its timestamp, seed, map, mission and warbands, plus a list of
 * ActionEvent entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ActionEvent
{
		public Actions type;

		/// <summary>
		/// Index fields start at -1 until they are assigned.
		/// </summary>
		public int characterIndex = -1;
		public int playerIndex = -1;

		public int targetIndex = -1;
		public int targetPlayerIndex = -1;

		public bool charging;
		public Vector3 destination;

		public int selectedItem = -1;
}

[Serializable]
public class MatchRecord
{
		public long timestamp;
		public int seed;
		public string map;
		public MissionData mission;

		public List<WarbandData> warbands = new List<WarbandData> ();
		public List<ActionEvent> events = new List<ActionEvent> ();
}
