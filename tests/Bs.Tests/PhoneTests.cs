using Bs.Host;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    /// <summary>The game run by the host as a phone (the start option "phone"), played by taps and tilts.</summary>
    public class PhoneTests : Engine
    {
        // A first run on a phone, back in the lobby after the first level, zoomed into its package.
        GameHost StartInLobby()
        {
            var host = new GameHost();
            // The phone option runs the game as a phone, so input comes by taps and tilts.
            host.Start(DataPath, GameHost.PhoneOption);
            host.Execute("until Warning");
            host.Execute("tap 640 360");
            host.Execute("until GamePlay");
            host.Execute("tap 64 672");
            // After the first level the lobby is zoomed into its package.
            Assert.Contains("lobby: Zoomed", host.Execute("until LobbyPlay"));
            host.Execute("frames 60");
            return host;
        }

        [Fact]
        public void SoldPackageOpensItsShopWhichFailsWithoutAStoreAndThePackageStaysLocked()
        {
            var host = StartInLobby();
            host.Execute("tap 176 672");
            host.Execute("frames 120");
            host.Execute("tap 64 360");
            host.Execute("frames 120");
            host.Execute("tap 800 544");
            host.Execute("frames 120");
            // The shop waits for the store before it tells what failed.
            Assert.Contains("ShopMessageTitle \"Please wait...\"", host.Execute("look"));
            host.Execute("frames 900");
            string look = host.Execute("look");
            Assert.Contains("ShopMessageTitle \"No internet connection!\"", look);
            Assert.DoesNotContain("PackageShop/", look);
            // The failed purchase leaves the package Locked in the saved prefs file.
            Assert.Contains("[myphotos,Locked,", System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "playerprefs.txt")));
        }

        [Fact]
        public void TapFreeFromTheSettingsLetsATiltSlideThePictureUntilTheStopButtonRecalibrates()
        {
            var host = StartInLobby();

            // the settings of a phone: its own buttons, the privacy policy opens its page, tap-free goes on
            host.Execute("tap 64 672");
            host.Execute("until Settings");
            host.Execute("frames 30");
            string look = host.Execute("look");
            Assert.Contains("SettingsProperties/TapFreeButton off", look);
            // A phone shows no fullscreen button.
            Assert.DoesNotContain("FullscreenButton", look);
            Assert.Contains("opened url https://www.studio.example/privacy-policy/", host.Execute("tap 880 440"));
            host.Execute("tap 400 280");
            Assert.Contains("SettingsProperties/TapFreeButton on", host.Execute("look"));
            host.Execute("tap 64 672");
            host.Execute("until LobbyPlay");
            host.Execute("frames 60");

            // a tap zooms into the package, Play plays its level, OK takes the tap-free offer
            host.Execute("tap 640 376");
            Assert.Contains("lobby: Zoomed", host.Execute("frames 60"));
            host.Execute("tap 640 96");
            Assert.Contains("map: first-1", host.Execute("until GamePlay"));
            host.Execute("tap 640 96");
            host.Execute("frames 120");
            Assert.Contains("TapFreeSelectYesText \"OK\"", host.Execute("look"));
            host.Execute("tap 800 264");
            host.Execute("frames 60");

            // the phone tilted to the right and away slides the picture; the StopButton makes the tilt the rest
            BsMapLayer layer = Object.FindObjectOfType<BsGame>().CurrentMap.Layers[0];
            Vector2 before = layer.Sliding;
            // The tilt is a gravity vector of about unit length, held for 300 frames.
            host.Execute("tilt 0.4 0.3 -0.87 300");
            Vector2 tilted = layer.Sliding;
            Assert.True((tilted - before).magnitude > 0.01f, before + " " + tilted);
            Assert.Contains("GameProperties/StopButton", host.Execute("look"));
            // The StopButton takes the current tilt as the new rest, so the picture stops sliding.
            host.Execute("tap 64 48");
            Vector2 stopped = layer.Sliding;
            host.Execute("frames 120");
            Assert.Equal(stopped, layer.Sliding);

            // a tilt steered to and fro sideways only still slides the picture after the leaning pause's wait (10 s)
            Quaternion rest = Quaternion.FromToRotation(Vector3.back, new Vector3(0.4f, 0.3f, -0.87f));
            for (int i = 0; i < 50; i++)
            {
                // Alternating between 0.45 and 0.05 sideways, each vector still about unit length
                // (0.45² + 0.893² ≈ 1).
                Vector3 a = rest * new Vector3(i % 2 == 0 ? 0.45f : 0.05f, 0f, i % 2 == 0 ? -0.893f : -0.999f);
                stopped = layer.Sliding;
                // InvariantCulture keeps "." as the decimal point in the command text.
                host.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tilt {0} {1} {2} 20", a.x, a.y, a.z));
            }
            Assert.NotEqual(stopped, layer.Sliding);
        }
    }
}
