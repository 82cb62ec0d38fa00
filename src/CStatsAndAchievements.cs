namespace SteamNet
{
    public struct CStatsAndAchievements
    {
        public byte m_dataAvailable;

        public byte m_sentData;

        public byte m_storeStats;

        // The six stats lie in the order of NativeMethods.StatNames.
        public int m_glideTime;

        public int m_singTime;

        public int m_stuckTime;

        public int m_bounceCount;

        public int m_dashCount;

        public int m_backCount;
    }
}
