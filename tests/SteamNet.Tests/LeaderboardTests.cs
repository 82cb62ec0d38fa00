using Steamworks;
using Xunit;

namespace SteamNet.Tests
{
    public class LeaderboardTests
    {
        [Fact]
        public void UpdateScoreUploadsToTheFoundLeaderboardAndALowerScoreLeavesTheBest()
        {
            using (var steam = new SteamWrapper())
            {
                Assert.True(steam.RequestLeaderboard(1));
                // Without this Update the handle has not arrived, and the next test expects a
                // score sent then to be lost.
                steam.Update();
                steam.UpdateScore(1, 40);
                steam.Update();
                Assert.Equal(40, SteamUserStats.GetLeaderboardScore("LB_1"));
                steam.UpdateScore(1, 30);
                steam.Update();
                Assert.Equal(40, SteamUserStats.GetLeaderboardScore("LB_1"));
            }
        }

        [Fact]
        public void UpdateScoreBeforeTheLeaderboardWasFoundRecordsNothing()
        {
            using (var steam = new SteamWrapper())
            {
                steam.RequestLeaderboard(3);
                steam.UpdateScore(3, 50);
                steam.Update();
                Assert.Null(SteamUserStats.GetLeaderboardScore("LB_3"));
            }
        }

        [Fact]
        public void RequestLeaderboardOutsideTheTableFails()
        {
            using (var steam = new SteamWrapper())
            {
                // Capacity 13 is one past the last valid index, 12.
                Assert.False(steam.RequestLeaderboard(CLeaderboards.Capacity));
            }
        }
    }
}
