using System.Collections.Generic;
using SteamNet;
using Xunit;

// The Steam stand-in keeps static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SteamNet.Tests
{
    public class SteamWrapperTests
    {
        [Fact]
        public void CanStartIsFalseWhileSteamAsksForARelaunch()
        {
            Assert.False(SteamWrapper.CanStart());
        }

        [Fact]
        public unsafe void ConstructorConnectsAndCreatesBothNativeObjects()
        {
            using (var steam = new SteamWrapper())
            {
                Assert.True(steam.SteamOk);
                // The method is unsafe only so the pointer fields can be compared with null.
                Assert.True(steam.m_statsAndAchievments != null);
                Assert.True(steam.m_leaderboards != null);
            }
        }

        [Fact]
        public void DisposeShutsDownAndASecondDisposeIsHarmless()
        {
            var steam = new SteamWrapper();
            steam.Dispose();
            Assert.False(steam.SteamOk);
            Assert.False(steam.RequestStats());
            // After Dispose the test expects -1 rather than a stored stat value.
            Assert.Equal(-1, steam.GlideTime);
            steam.Dispose();
        }

        [Fact]
        public void FireLogReachesSubscribedHandlersButNotARemovedOne()
        {
            using (var steam = new SteamWrapper())
            {
                var seen = new List<string>();
                SteamWrapper.LogEventHandler kept = i => seen.Add("kept " + i);
                SteamWrapper.LogEventHandler removed = i => seen.Add("removed " + i);
                steam.LogEvent += kept;
                steam.LogEvent += removed;
                steam.FireLog(1);
                steam.LogEvent -= removed;
                steam.FireLog(2);
                // Handlers run in the order they were added, and the removed one misses only the
                // second call.
                Assert.Equal(new[] { "kept 1", "removed 1", "kept 2" }, seen);
            }
        }
    }
}
