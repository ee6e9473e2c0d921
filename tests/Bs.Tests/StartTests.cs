/*
 * End-to-end run of the game through GameHost text commands ("until", "tap", "frames", "look"),
 * checking each output string. A second host started on the same DataPath must skip the warning,
 * resume at first-2, and list both levels as played, with first-2 current.
 */
using Bs.Host;
using Xunit;

namespace Bs.Tests
{
    public class StartTests : Engine
    {
        [Fact]
        public void TitleWarningLobbyAndLevelThenASecondRunFindsTheProgress()
        {
            var host = new GameHost();
            host.Start(DataPath);
            Assert.Contains("action: Warning", host.Execute("until Warning"));
            host.Execute("tap 640 360");
            Assert.Contains("map: first-1", host.Execute("until GamePlay"));
            host.Execute("tap 64 672");
            Assert.Contains("action: LobbyPlay", host.Execute("until LobbyPlay"));
            host.Execute("frames 60");
            host.Execute("tap 640 376");
            host.Execute("tap 640 376");
            Assert.Contains("map: first-2", host.Execute("until GamePlay"));

            // A fresh host on the same DataPath reads the progress the first run left behind.
            var second = new GameHost();
            second.Start(DataPath);
            string start = second.Execute("until GamePlay");
            Assert.DoesNotContain("action: Warning", start);
            Assert.Contains("map: first-2", start);
            second.Execute("tap 64 672");
            second.Execute("until LobbyPlay");
            second.Execute("frames 60");
            string lobby = second.Execute("look");
            Assert.Contains("first-1 Played", lobby);
            Assert.Contains("first-2 Played current", lobby);
        }
    }
}
