/*
 * Bridges native-style calls to the Steamworks API and keeps registries of live
 * CStatsAndAchievements and CLeaderboards blocks by address. Stats requests and stores are
 * answered later through two events that the static constructor subscribes to, and their handlers
 * write into every registered stats block. Leaderboard lookups likewise write a handle into their
 * block later, but only if that block is still registered. A block must therefore be constructed
 * before use and destroyed before its memory is freed with delete.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Steamworks;

namespace SteamNet
{
    internal static unsafe class NativeMethods
    {
        /// <summary>
        /// Index i names the i-th int after &amp;m_glideTime in the loops below, so a new stat
        /// needs a field in the same place.
        /// </summary>
        private static readonly string[] StatNames = { "GlideTime", "SingTime", "StuckTime", "BounceCount", "DashCount", "BackCount" };

        // The live native objects, by address, that Steam results may write into.
        private static readonly HashSet<IntPtr> statsObjects = new HashSet<IntPtr>();

        /// <summary>
        /// Checked by the leaderboard lookup callback before it writes a handle.
        /// </summary>
        private static readonly HashSet<IntPtr> leaderboardsObjects = new HashSet<IntPtr>();

        /// <summary>
        /// Runs before any member is first used, so both handlers are in place before any request
        /// can be answered.
        /// </summary>
        static NativeMethods()
        {
            SteamUserStats.UserStatsReceived += OnUserStatsReceived;
            SteamUserStats.UserStatsStored += OnUserStatsStored;
        }

        public static void* @new(uint size)
        {
            // AllocHGlobal does not zero the block; the construct methods clear it.
            return (void*)Marshal.AllocHGlobal((int)size);
        }

        public static void delete(void* block)
        {
            // Call the matching destroy first, so neither registry holds a freed address that a
            // later callback would write into.
            Marshal.FreeHGlobal((IntPtr)block);
        }

        public static bool SteamAPI_RestartAppIfNecessary(uint appId)
        {
            return SteamAPI.RestartAppIfNecessary(appId);
        }

        public static bool SteamAPI_Init()
        {
            return SteamAPI.Init();
        }

        public static void SteamAPI_RunCallbacks()
        {
            SteamAPI.RunCallbacks();
        }

        public static void SteamAPI_Shutdown()
        {
            SteamAPI.Shutdown();
        }

        public static CStatsAndAchievements* constructStatsAndAchievements(CStatsAndAchievements* p)
        {
            *p = default(CStatsAndAchievements);
            // From now on every UserStatsReceived fills this block; a duplicate address is kept
            // once.
            statsObjects.Add((IntPtr)p);
            return p;
        }

        public static void destroyStatsAndAchievements(CStatsAndAchievements* p)
        {
            // Later callbacks skip this block; an unknown address changes nothing.
            statsObjects.Remove((IntPtr)p);
        }

        public static CLeaderboards* constructLeaderboards(CLeaderboards* p)
        {
            *p = default(CLeaderboards);
            leaderboardsObjects.Add((IntPtr)p);
            return p;
        }

        public static void destroyLeaderboards(CLeaderboards* p)
        {
            leaderboardsObjects.Remove((IntPtr)p);
        }

        public static bool request(CStatsAndAchievements* p)
        {
            // True only means the request was accepted; the values arrive later through
            // OnUserStatsReceived.
            return SteamUserStats.RequestCurrentStats();
        }

        private static void OnUserStatsReceived()
        {
            // Every registered block is filled, not just the one that asked.
            foreach (IntPtr address in statsObjects)
            {
                CStatsAndAchievements* p = (CStatsAndAchievements*)address;
                // values[0] is m_glideTime, values[2] m_stuckTime, values[5] m_backCount.
                int* values = &p->m_glideTime;
                for (int i = 0; i < StatNames.Length; i++)
                {
                    SteamUserStats.GetStat(StatNames[i], out values[i]);
                }
                // Set only after all six stats are written.
                p->m_dataAvailable = 1;
            }
        }

        private static void OnUserStatsStored()
        {
            foreach (IntPtr address in statsObjects)
            {
                ((CStatsAndAchievements*)address)->m_sentData = 1;
            }
        }

        /// <summary>
        /// Does nothing unless m_storeStats is set. If StoreStats fails, the flag stays 1, so a
        /// later call copies and sends again.
        /// </summary>
        public static bool storeStatsFromMemory(CStatsAndAchievements* p)
        {
            if (p->m_storeStats == 0)
            {
                return false;
            }
            int* values = &p->m_glideTime;
            for (int i = 0; i < StatNames.Length; i++)
            {
                SteamUserStats.SetStat(StatNames[i], values[i]);
            }
            // Cleared before sending, so only the stored event that answers this send sets it back
            // to 1.
            p->m_sentData = 0;
            bool sent = SteamUserStats.StoreStats();
            p->m_storeStats = sent ? (byte)0 : (byte)1;
            return sent;
        }

        public static bool increment(CStatsAndAchievements* p)
        {
            int games;
            // NumGames is not one of the six stats in the block; if reading it fails, nothing is
            // written.
            if (!SteamUserStats.GetStat("NumGames", out games) || !SteamUserStats.SetStat("NumGames", games + 1))
            {
                return false;
            }
            p->m_storeStats = 1;
            return storeStatsFromMemory(p);
        }

        public static bool unlockAchievement(CStatsAndAchievements* p, int id)
        {
            // For example, id 3 sets "ACH_3".
            if (!SteamUserStats.SetAchievement("ACH_" + id))
            {
                return false;
            }
            p->m_storeStats = 1;
            // The store result is not passed on: once the achievement is set this returns true,
            // and a failed store leaves m_storeStats at 1.
            storeStatsFromMemory(p);
            return true;
        }

        public static bool isAchievementUnlocked(CStatsAndAchievements* p, int index)
        {
            bool unlocked;
            // True only when the read succeeds and the achievement is set.
            return SteamUserStats.GetAchievement("ACH_" + index, out unlocked) && unlocked;
        }

        public static bool requestLeaderboardIndex(CLeaderboards* p, int index)
        {
            // m_handles is a fixed buffer with no bounds check, so the index is checked here
            // first.
            if (!InTable(index))
            {
                return false;
            }
            IntPtr address = (IntPtr)p;
            return SteamUserStats.FindOrCreateLeaderboard("LB_" + index, handle =>
            {
                // A block destroyed before the handle arrives is not written.
                if (leaderboardsObjects.Contains(address))
                {
                    ((CLeaderboards*)address)->m_handles[index] = handle;
                }
            });
        }

        private static bool InTable(int index)
        {
            // With Capacity 13, indices 0 to 12 pass.
            return index >= 0 && index < CLeaderboards.Capacity;
        }

        public static void updateScore(CLeaderboards* p, int lbIndex, int scoreValue)
        {
            // A handle of 0 means the lookup has not answered yet, so no score is sent.
            if (InTable(lbIndex) && p->m_handles[lbIndex] != 0)
            {
                SteamUserStats.UploadLeaderboardScore(p->m_handles[lbIndex], scoreValue);
            }
        }
    }
}
