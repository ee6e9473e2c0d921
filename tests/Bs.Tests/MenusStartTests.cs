/*
 * Drives the whole game through a GameHost from text commands: Start loads the "menus" data,
 * "until" runs frames until the named menu or scene is shown, and "click", "set", "press",
 * "release", "drag" and "look" act on the screen and report what they see. Each test walks a chain
 * of screens in order, checks the reported text along the way, and ends by asserting that nothing
 * logged starts with "Exception".
 */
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
            // The splash has to pass first, so the main menu is reached only by running until it
            // appears, with the first music track already playing.
            Assert.Contains("menu: Main  music: music-1", host.Execute("until Main"));

            host.Execute("click Settings");
            host.Execute("until Settings");
            host.Execute("set MusicSlider 0.4");
            host.Execute("click Back");
            host.Execute("until Main");
            // Leaving Settings stores the slider value in the first user's PlayerPrefs; the
            // default of 1 makes a missing key fail the check.
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("User.0.MusicVolume", 1f), 3);

            host.Execute("click Shop");
            host.Execute("until Shop");
            Assert.Contains("box: ConnectionFailed", host.Execute("click Buy"));
            host.Execute("click Home");
            host.Execute("until Main");

            host.Execute("click Highscores");
            // With no connection, Highscores opens the ConnectionFailed box instead of scores, and
            // OK closes it back to Main.
            Assert.Contains("box: ConnectionFailed", host.Execute("until Highscores"));
            host.Execute("click OK");
            Assert.Contains("menu: Main", host.Execute("until Main"));

            host.Execute("click Quit");
            Assert.Contains("box    QuitBox", host.Execute("look"));
            Assert.Contains("the game quit", host.Execute("click Yes"));
            Assert.DoesNotContain(Logged, line => line.StartsWith("Exception"));
        }

        [Fact]
        public void PlayEntersTheSessionSceneWhoseItemsAndMenuRunAndComesBackToTheMainMenu()
        {
            var host = new GameHost();
            host.Start(DataPath, "menus");
            host.Execute("until Main");
            host.Execute("click Play");
            Assert.Contains("menu: Game  scene: Iddle", host.Execute("until Iddle"));

            // Pressing over the Box item reports it, and releasing without moving counts as a
            // click on it.
            Assert.Contains("pressed: Box", host.Execute("press 400 360"));
            Assert.Contains("click: happened", host.Execute("release"));
            host.Execute("drag 800 200 1000 200");
            host.Execute("click Level+");
            host.Execute("click Level+");
            host.Execute("click Level-");
            string look = host.Execute("look");
            // The drag ends at 1000,200, so that becomes the last pressed point, while the Box
            // item stays at 400,360.
            Assert.Contains("last pressed at 1000,200", look);
            Assert.Contains("item   Box Box at 400,360", look);
            // Two Level+ clicks and one Level- click leave the restart text at Level:2.
            Assert.Contains("text   RestartText \"Level:2\"", look);

            host.Execute("click MainMenu");
            Assert.Contains("menu: Main", host.Execute("until Main"));
            Assert.DoesNotContain(Logged, line => line.StartsWith("Exception"));
        }
    }
}
