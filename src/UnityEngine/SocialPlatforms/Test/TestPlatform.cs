/*
 * Implements ISocialPlatform in process, and every callback reports success synchronously, before
 * the method returns. Authenticate marks a TestUser as signed in. ReportProgress fills m_Progress,
 * which LoadAchievements turns into TestAchievement objects and ShowAchievementsUI writes to the
 * log. ReportScore appends to per-board lists in m_Scores.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms.Test
{
    /// <summary>
    /// The social platform of players without a store account: one local user, always signed in,
    /// with achievements and scores kept in memory for the session.
    /// </summary>
    public class TestPlatform : ISocialPlatform
    {
        /// <summary>
        /// The user that localUser returns; Authenticate changes it only when this same object is
        /// passed in.
        /// </summary>
        private TestUser m_LocalUser = new TestUser();
        /// <summary>
        /// Maps an achievement ID to a percentage; only ResetAllAchievements empties it. A null ID
        /// makes the Dictionary throw ArgumentNullException.
        /// </summary>
        private Dictionary<string, double> m_Progress = new Dictionary<string, double>();
        /// <summary>
        /// Maps a board ID to every score reported for it, in report order with duplicates kept;
        /// the lists are never sorted or trimmed.
        /// </summary>
        private Dictionary<string, List<long>> m_Scores = new Dictionary<string, List<long>>();

        public ILocalUser localUser { get { return m_LocalUser; } }

        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            TestUser testUser = user as TestUser;
            // A null user, or one that is not a TestUser, is left untouched, yet the callback
            // still gets true.
            if (testUser != null)
            {
                testUser.SetAuthenticated(true);
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        public void Authenticate(ILocalUser user, Action<bool, string> callback)
        {
            // Passing a null callback marks the user without firing a second callback; the error
            // string given is always null.
            Authenticate(user, (Action<bool>)null);
            if (callback != null)
            {
                callback(true, null);
            }
        }

        /// <summary>
        /// Keeps the highest progress reported for each achievement.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            double current;
            // A first report is stored whatever its value. For example, reports of 40, then 25,
            // then 60 leave 60, because 25 fails the greater-than test.
            if (!m_Progress.TryGetValue(achievementID, out current) || progress > current)
            {
                m_Progress[achievementID] = progress;
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ResetAllAchievements()
        {
            // Only progress is cleared; scores in m_Scores stay.
            m_Progress.Clear();
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            List<long> scores;
            // The first score for a board creates that board's list.
            if (!m_Scores.TryGetValue(board, out scores))
            {
                scores = new List<long>();
                m_Scores[board] = scores;
            }
            scores.Add(score);
            if (callback != null)
            {
                callback(true);
            }
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            // A fresh snapshot is built on every call; with no progress the callback gets an empty
            // array, not null.
            List<IAchievement> list = new List<IAchievement>();
            foreach (KeyValuePair<string, double> entry in m_Progress)
            {
                list.Add(new TestAchievement(entry.Key, entry.Value));
            }
            if (callback != null)
            {
                callback(list.ToArray());
            }
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements: " + m_Progress.Count);
            foreach (KeyValuePair<string, double> entry in m_Progress)
            {
                // A stored 60 is logged as "60%", with no rounding or clamping.
                Debug.Log(entry.Key + ": " + entry.Value + "%");
            }
        }
    }

    /// <summary>
    /// An achievement kept by TestPlatform; completed at 100 percent.
    /// </summary>
    public class TestAchievement : IAchievement
    {
        /// <summary>
        /// The value is kept as given, with no clamping to the range 0 to 100.
        /// </summary>
        public TestAchievement(string id, double percentCompleted)
        {
            this.id = id;
            this.percentCompleted = percentCompleted;
        }

        public string id { get; set; }
        public double percentCompleted { get; set; }
        /// <summary>
        /// For example, 99.9 is not completed, while 100 or any larger reported value is.
        /// </summary>
        public bool completed { get { return percentCompleted >= 100; } }
    }
}
