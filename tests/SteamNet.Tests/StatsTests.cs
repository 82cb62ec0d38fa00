using Steamworks;
using Xunit;

namespace SteamNet.Tests
{
    public class StatsTests
    {
        /// <summary>
        /// The caller owns the returned wrapper and must dispose it.
        /// </summary>
        private static SteamWrapper WithStats()
        {
            var steam = new SteamWrapper();
            steam.RequestStats();
            steam.Update();
            return steam;
        }

        [Fact]
        public void StatStoredByOneWrapperIsReadByTheNext()
        {
            int dashes;
            using (var first = new SteamWrapper())
            {
                Assert.True(first.RequestStats());
                // False until Update delivers the queued stats result.
                Assert.False(first.StatsAvailable());
                first.Update();
                Assert.True(first.StatsAvailable());
                // Built from the current value, so the check holds whatever an earlier run stored.
                dashes = first.DashCount + 1;
                first.DashCount = dashes;
                first.Update();
            }
            using (var second = WithStats())
            {
                Assert.Equal(dashes, second.DashCount);
            }
        }

        [Fact]
        public void StatsUploadedOnlyOnceUpdateDeliversTheConfirmation()
        {
            using (var steam = WithStats())
            {
                steam.SingTime = 5;
                // The stored confirmation is queued and only arrives with the next Update.
                Assert.False(steam.StatsUploaded());
                steam.Update();
                Assert.True(steam.StatsUploaded());
            }
        }

        [Fact]
        public void IncrementStatRaisesNumGamesByOne()
        {
            using (var steam = WithStats())
            {
                int before, after;
                SteamUserStats.GetStat("NumGames", out before);
                Assert.True(steam.IncrementStat());
                SteamUserStats.GetStat("NumGames", out after);
                Assert.Equal(before + 1, after);
            }
        }

        [Fact]
        public void UnlockedAchievementReadsUnlockedAndAnotherStaysLocked()
        {
            using (var steam = new SteamWrapper())
            {
                Assert.True(steam.RequestAchievement());
                steam.Update();
                Assert.True(steam.AchievementAvailable());
                Assert.True(steam.UnlockAchievment(3));
                Assert.True(steam.AchievementUnlocked(3));
                // No test here sets achievement 4, so it stays locked even though achievements
                // outlive each wrapper.
                Assert.False(steam.AchievementUnlocked(4));
            }
        }

        [Fact]
        public void UnlockAchievmentBeforeTheStatsArrivedFails()
        {
            using (var steam = new SteamWrapper())
            {
                Assert.False(steam.UnlockAchievment(5));
            }
        }
    }
}
