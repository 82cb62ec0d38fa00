// Stands in for the Steam client and its steam_api library: one user's stats, achievements and
// leaderboards, kept in memory for the life of the process.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        private static readonly HashSet<string> achievements = new HashSet<string>();
        private static readonly List<string> leaderboards = new List<string>();
        private static readonly Dictionary<string, int> bestScores = new Dictionary<string, int>();

        internal static bool statsReceived;

        public static event Action UserStatsReceived;

        public static event Action UserStatsStored;

        public static bool RequestCurrentStats()
        {
            return SteamAPI.Queue(() =>
            {
                statsReceived = true;
                UserStatsReceived?.Invoke();
            });
        }

        /// <summary>
        /// Once stats have arrived, any name gives true here and an unknown stat reads as 0, unlike
        /// the Steam API, which returns false for a stat that is not defined.
        /// </summary>
        public static bool GetStat(string name, out int value)
        {
            stats.TryGetValue(name, out value);
            return statsReceived;
        }

        public static bool SetStat(string name, int value)
        {
            if (statsReceived)
            {
                stats[name] = value;
            }
            return statsReceived;
        }

        /// <summary>
        /// An unknown achievement name also returns true here, where the Steam API returns false.
        /// </summary>
        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = achievements.Contains(name);
            return statsReceived;
        }

        public static bool SetAchievement(string name)
        {
            if (statsReceived)
            {
                achievements.Add(name);
            }
            return statsReceived;
        }

        public static bool StoreStats()
        {
            return statsReceived && SteamAPI.Queue(() => UserStatsStored?.Invoke());
        }

        public static bool FindOrCreateLeaderboard(string name, Action<ulong> onFound)
        {
            return SteamAPI.Queue(() =>
            {
                int index = leaderboards.IndexOf(name);
                if (index < 0)
                {
                    leaderboards.Add(name);
                    index = leaderboards.Count - 1;
                }
                onFound((ulong)index + 1);
            });
        }

        // Keeps the user's best (the higher) score.
        public static bool UploadLeaderboardScore(ulong leaderboard, int score)
        {
            string name = leaderboards[(int)leaderboard - 1];
            return SteamAPI.Queue(() =>
            {
                int best;
                if (!bestScores.TryGetValue(name, out best) || score > best)
                {
                    bestScores[name] = score;
                }
            });
        }

        public static int? GetLeaderboardScore(string name)
        {
            int score;
            return bestScores.TryGetValue(name, out score) ? score : (int?)null;
        }
    }
}
