/*
 * Wraps the native Steam API and two natively allocated helper objects, one for stats and
 * achievements and one for leaderboards. The constructor starts Steam and, only if that succeeds,
 * builds both helpers; every later request, stat property and leaderboard call goes through their
 * pointers. Callers should check CanStart before constructing, call Update regularly so results
 * and flags arrive, and Dispose at the end to shut Steam down and free both objects. A LogEvent
 * delegate lets native-side or game code report integer codes to subscribers.
 */
using System;
using System.Runtime.CompilerServices;

namespace SteamNet
{
    public unsafe class SteamWrapper : IDisposable
    {
        // Replace with the application's own app id.
        private const uint SteamAppId = 0u;

        /// <summary>
        /// Pointer to the natively allocated stats helper; null when Steam failed to start or after
        /// release, and the stat properties check it before touching memory.
        /// </summary>
        public CStatsAndAchievements* m_statsAndAchievments;

        public CLeaderboards* m_leaderboards;

        /// <summary>
        /// Result of SteamAPI_Init; request methods use it as their guard and Shutdown clears it
        /// once the API is shut down.
        /// </summary>
        public bool m_steamOk;

        /// <summary>
        /// SteamAPI_RestartAppIfNecessary returns true when Steam will relaunch the game itself, so
        /// false here means the current process may carry on.
        /// </summary>
        public static bool CanStart()
        {
            return NativeMethods.SteamAPI_RestartAppIfNecessary(SteamAppId) == false;
        }

        public SteamWrapper()
        {
            m_steamOk = false;
            // When Init returns false, both helper pointers stay null and all guarded calls return
            // false.
            m_steamOk = NativeMethods.SteamAPI_Init();
            if (m_steamOk)
            {
                // Raw memory comes from the native allocator and is then initialised in place by
                // the matching construct call.
                CStatsAndAchievements* statsBlock = (CStatsAndAchievements*)NativeMethods.@new(128u);
                CStatsAndAchievements* statsAndAchievments;
                bool statsConstructed = false;
                // If the construct call throws, the flag stays false and the finally block frees
                // the raw block, so nothing leaks; on success the block is kept and owned by this
                // wrapper.
                try
                {
                    // A null allocation leaves the field null instead of passing null to the
                    // constructor.
                    statsAndAchievments = statsBlock != null ? NativeMethods.constructStatsAndAchievements(statsBlock) : null;
                    statsConstructed = true;
                }
                finally
                {
                    if (!statsConstructed)
                    {
                        NativeMethods.delete(statsBlock);
                    }
                }
                m_statsAndAchievments = statsAndAchievments;

                // Same allocate, construct, free-on-failure pattern as the stats helper, this time
                // for leaderboards.
                CLeaderboards* leaderboardsBlock = (CLeaderboards*)NativeMethods.@new(104u);
                CLeaderboards* leaderboards;
                bool leaderboardsConstructed = false;
                try
                {
                    leaderboards = leaderboardsBlock != null ? NativeMethods.constructLeaderboards(leaderboardsBlock) : null;
                    leaderboardsConstructed = true;
                }
                finally
                {
                    if (!leaderboardsConstructed)
                    {
                        NativeMethods.delete(leaderboardsBlock);
                    }
                }
                m_leaderboards = leaderboards;
            }
        }

        /// <summary>
        /// Pumps Steam callbacks; flags such as m_dataAvailable and m_sentData only change when
        /// this runs, so call it every frame.
        /// </summary>
        public void Update()
        {
            NativeMethods.SteamAPI_RunCallbacks();
        }

        public bool RequestStats()
        {
            if (!m_steamOk)
            {
                return false;
            }
            // Starts an asynchronous fetch; true means the request was issued, not that data is
            // ready, which StatsAvailable reports after later Update calls.
            return NativeMethods.request(m_statsAndAchievments);
        }

        public bool StatsAvailable()
        {
            // Reads the native flag directly, without the m_steamOk guard, so it needs a
            // successfully constructed wrapper or the pointer is null.
            return m_statsAndAchievments->m_dataAvailable != 0;
        }

        public bool StatsUploaded()
        {
            // Like StatsAvailable, this dereferences the helper without a null check and reflects
            // the native sent flag.
            return m_statsAndAchievments->m_sentData != 0;
        }

        public bool IncrementStat()
        {
            if (!m_steamOk)
            {
                return false;
            }
            return NativeMethods.increment(m_statsAndAchievments);
        }

        public bool UnlockAchievment(int id)
        {
            if (!m_steamOk)
            {
                return false;
            }
            return NativeMethods.unlockAchievement(m_statsAndAchievments, id);
        }

        /// <summary>
        /// Issues the same native request as RequestStats, because stats and achievements share one
        /// helper object.
        /// </summary>
        public bool RequestAchievement()
        {
            if (!m_steamOk)
            {
                return false;
            }
            return NativeMethods.request(m_statsAndAchievments);
        }

        /// <summary>
        /// Reads the same flag as StatsAvailable, so both report readiness of the one shared fetch.
        /// </summary>
        public bool AchievementAvailable()
        {
            return m_statsAndAchievments->m_dataAvailable != 0;
        }

        /// <summary>
        /// Not guarded by m_steamOk; the index goes straight to the native helper.
        /// </summary>
        public bool AchievementUnlocked(int index)
        {
            return NativeMethods.isAchievementUnlocked(m_statsAndAchievments, index);
        }

        public bool RequestLeaderboard(int index)
        {
            if (!m_steamOk)
            {
                return false;
            }
            return NativeMethods.requestLeaderboardIndex(m_leaderboards, index);
        }

        /// <summary>
        /// Unguarded, so the leaderboards pointer must be non-null; the score is sent for the given
        /// leaderboard index.
        /// </summary>
        public void UpdateScore(int lbIndex, int scoreValue)
        {
            NativeMethods.updateScore(m_leaderboards, lbIndex, scoreValue);
        }

        public bool SteamOk => m_steamOk;

        /// <summary>
        /// Returns -1 when there is no stats helper, so a real value of -1 cannot be told apart
        /// from absence.
        /// </summary>
        public int GlideTime
        {
            get
            {
                if (m_statsAndAchievments != null)
                {
                    return m_statsAndAchievments->m_glideTime;
                }
                return -1;
            }
            set
            {
                CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
                if (statsAndAchievments != null)
                {
                    // The value is written first and the store flag set before the native store
                    // call, so that call sees both the new value and the request to store. The
                    // other stat properties follow the same pattern.
                    statsAndAchievments->m_glideTime = value;
                    statsAndAchievments->m_storeStats = 1;
                    NativeMethods.storeStatsFromMemory(statsAndAchievments);
                }
            }
        }

        /// <summary>
        /// Same read, write, flag and store sequence as GlideTime, for the sing time field.
        /// </summary>
        public int SingTime
        {
            get
            {
                if (m_statsAndAchievments != null)
                {
                    return m_statsAndAchievments->m_singTime;
                }
                return -1;
            }
            set
            {
                CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
                if (statsAndAchievments != null)
                {
                    statsAndAchievments->m_singTime = value;
                    statsAndAchievments->m_storeStats = 1;
                    NativeMethods.storeStatsFromMemory(statsAndAchievments);
                }
            }
        }

        /// <summary>
        /// Same pattern as GlideTime, for the stuck time field.
        /// </summary>
        public int StuckTime
        {
            get
            {
                if (m_statsAndAchievments != null)
                {
                    return m_statsAndAchievments->m_stuckTime;
                }
                return -1;
            }
            set
            {
                CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
                if (statsAndAchievments != null)
                {
                    statsAndAchievments->m_stuckTime = value;
                    statsAndAchievments->m_storeStats = 1;
                    NativeMethods.storeStatsFromMemory(statsAndAchievments);
                }
            }
        }

        /// <summary>
        /// Same pattern as GlideTime, for the bounce count field.
        /// </summary>
        public int BounceCount
        {
            get
            {
                if (m_statsAndAchievments != null)
                {
                    return m_statsAndAchievments->m_bounceCount;
                }
                return -1;
            }
            set
            {
                CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
                if (statsAndAchievments != null)
                {
                    statsAndAchievments->m_bounceCount = value;
                    statsAndAchievments->m_storeStats = 1;
                    NativeMethods.storeStatsFromMemory(statsAndAchievments);
                }
            }
        }

        /// <summary>
        /// Same pattern as GlideTime, for the dash count field.
        /// </summary>
        public int DashCount
        {
            get
            {
                if (m_statsAndAchievments != null)
                {
                    return m_statsAndAchievments->m_dashCount;
                }
                return -1;
            }
            set
            {
                CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
                if (statsAndAchievments != null)
                {
                    statsAndAchievments->m_dashCount = value;
                    statsAndAchievments->m_storeStats = 1;
                    NativeMethods.storeStatsFromMemory(statsAndAchievments);
                }
            }
        }

        /// <summary>
        /// Same pattern as GlideTime, for the back count field.
        /// </summary>
        public int BackCount
        {
            get
            {
                if (m_statsAndAchievments != null)
                {
                    return m_statsAndAchievments->m_backCount;
                }
                return -1;
            }
            set
            {
                CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
                if (statsAndAchievments != null)
                {
                    statsAndAchievments->m_backCount = value;
                    statsAndAchievments->m_storeStats = 1;
                    NativeMethods.storeStatsFromMemory(statsAndAchievments);
                }
            }
        }

        protected void raise_LogEvent(int i)
        {
            // Copying the handler to a local means a concurrent remove between the null check and
            // the call cannot leave a null delegate to invoke.
            LogEventHandler logEvent = logEventHandler;
            if (logEvent != null)
            {
                logEvent(i);
            }
        }

        /// <summary>
        /// Runs on explicit disposal: shuts the Steam API down once, then releases both helpers.
        /// </summary>
        private void Shutdown()
        {
            if (m_steamOk)
            {
                NativeMethods.SteamAPI_Shutdown();
                m_steamOk = false;
            }
            CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
            if (statsAndAchievments != null)
            {
                // Destroy runs before delete because the teardown needs the object's memory still
                // valid; reversing them would touch freed memory.
                NativeMethods.destroyStatsAndAchievements(statsAndAchievments);
                NativeMethods.delete(statsAndAchievments);
                // Nulling the field makes a second disposal skip this object instead of freeing it
                // twice.
                m_statsAndAchievments = null;
            }
            CLeaderboards* leaderboards = m_leaderboards;
            if (leaderboards != null)
            {
                NativeMethods.destroyLeaderboards(leaderboards);
                NativeMethods.delete(leaderboards);
                m_leaderboards = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Explicit disposal takes the full Shutdown path; the finalizer path frees only the native
        /// helpers and leaves SteamAPI_Shutdown uncalled.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Shutdown();
                return;
            }
            ReleaseNativeObjects();
        }

        ~SteamWrapper()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same destroy-then-delete and null-out sequence as Shutdown, without touching the Steam
        /// API or m_steamOk.
        /// </summary>
        private void ReleaseNativeObjects()
        {
            CStatsAndAchievements* statsAndAchievments = m_statsAndAchievments;
            if (statsAndAchievments != null)
            {
                NativeMethods.destroyStatsAndAchievements(statsAndAchievments);
                NativeMethods.delete(statsAndAchievments);
                m_statsAndAchievments = null;
            }
            CLeaderboards* leaderboards = m_leaderboards;
            if (leaderboards != null)
            {
                NativeMethods.destroyLeaderboards(leaderboards);
                NativeMethods.delete(leaderboards);
                m_leaderboards = null;
            }
        }

        /// <summary>
        /// Public entry point that raises LogEvent with the same local-copy pattern as
        /// raise_LogEvent.
        /// </summary>
        public void FireLog(int i)
        {
            LogEventHandler logEvent = logEventHandler;
            if (logEvent != null)
            {
                logEvent(i);
            }
        }

        private LogEventHandler logEventHandler;

        public event LogEventHandler LogEvent
        {
            // Synchronized accessors lock on this instance, so concurrent subscribe and
            // unsubscribe calls cannot lose each other's changes to the combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                logEventHandler = (LogEventHandler)Delegate.Combine(logEventHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                logEventHandler = (LogEventHandler)Delegate.Remove(logEventHandler, value);
            }
        }

        public delegate void LogEventHandler(int i);
    }
}
