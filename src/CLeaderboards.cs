namespace SteamNet
{
    public unsafe struct CLeaderboards
    {
        public const int Capacity = 13;

        // The handle of each leaderboard found so far, by index; 0 while not found.
        public fixed ulong m_handles[Capacity];
    }
}
