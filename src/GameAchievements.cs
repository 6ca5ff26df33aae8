/*
 * Achievement asset in which each entry has an id, an amount and a list mapping platform names to
 * that platform's own achievement id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[Serializable]
public class SocialAchievement {
    public string platform;
    public string id;
}

[Serializable]
public class GameAchievement {
	public string id;
	public int amount;
	public List<SocialAchievement> platforms;
}

[CreateAssetMenu(fileName="achievements", menuName="Core/Game Achievements", order=5)]
public class GameAchievements : ScriptableObject {
	public List<GameAchievement> list;
}
