// Stand-in for Crosstales.BWF.BWFManager (bad word filter plugin; the real plugin is not available here).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Crosstales.BWF.Model;

namespace Crosstales.BWF
{
    /// <summary>
    /// Checks text against a small list of its own: a listed word found as a whole word, in any
    /// case, makes the text offensive. Domains, capitals and punctuation are not checked.
    /// </summary>
    public static class BWFManager
    {
        private static readonly string[] badWords =
        {
            "arse", "arsehole", "asshole", "bastard", "bitch", "bollocks", "bugger", "bullshit",
            "crap", "cunt", "damn", "dick", "dickhead", "fuck", "fucker", "fucking", "motherfucker",
            "piss", "prick", "shit", "shithead", "slut", "twat", "wanker", "whore"
        };

        private static readonly Regex pattern = new Regex(@"\b(" + string.Join("|", badWords) + @")\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// True when the text holds a listed word; sources name word lists and are not used.
        /// </summary>
        public static bool Contains(string text, ManagerMask mask = ManagerMask.All, params string[] sources)
        {
            if (string.IsNullOrEmpty(text) || (mask & ManagerMask.BadWord) == 0)
            {
                return false;
            }

            return pattern.IsMatch(text);
        }
    }
}
