using Bs.Host;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    public class MenusStartTests : Engine
    {
        [Fact]
        public void MenusStartRunsTheScreensFromTheSplashToTheAnsweredQuit()
        {
            var host = new GameHost();
            host.Start(DataPath, "menus");
            Assert.Contains("menu: Main  music: music-1", host.Execute("until Main"));

            host.Execute("click Settings");
            host.Execute("until Settings");
            host.Execute("set MusicSlider 0.4");
            host.Execute("click Back");
            host.Execute("until Main");
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("User.0.MusicVolume", 1f), 3);

            host.Execute("click Shop");
            host.Execute("until Shop");
            Assert.Contains("box: ConnectionFailed", host.Execute("click Buy"));
            host.Execute("click Home");
            host.Execute("until Main");

            host.Execute("click Highscores");
            Assert.Contains("box: ConnectionFailed", host.Execute("until Highscores"));
            host.Execute("click OK");
            Assert.Contains("menu: Main", host.Execute("until Main"));

            host.Execute("click Quit");
            Assert.Contains("box    QuitBox", host.Execute("look"));
            Assert.Contains("the game quit", host.Execute("click Yes"));
            Assert.DoesNotContain(Logged, line => line.StartsWith("Exception"));
        }
    }
}
