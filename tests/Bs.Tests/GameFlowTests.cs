using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Bs.Host;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    /// <summary>The flows of BsGame played through the host by typed commands, as a player would.</summary>
    public class GameFlowTests : Engine
    {
        GameHost mHost;

        string Run(string command)
        {
            return mHost.Execute(command);
        }

        string Prefs()
        {
            // The host writes player prefs as text into the test's data folder.
            return File.ReadAllText(Path.Combine(DataPath, "playerprefs.txt"));
        }

        // A first run: the warning, the first level, then back to the lobby.
        void StartInLobby()
        {
            mHost = new GameHost();
            mHost.Start(DataPath);
            Run("until Warning");
            Run("tap 640 360");
            Run("until GamePlay");
            Run("tap 64 672");
            Run("until LobbyPlay");
            Run("frames 60");
        }

        // The "at" point of a button, text or level that look lists.
        static string At(string look, string name)
        {
            // A line starts with a kind word, then an optional path ending in "/", the name, and
            // later " at x,y"; returns "x y".
            Match match = Regex.Match(look, @"(?m)^\w+ +(\S+/)?" + Regex.Escape(name) + @" .*? at (-?\d+),(-?\d+)");
            Assert.True(match.Success, name + " is not on the screen:\n" + look);
            return match.Groups[2].Value + " " + match.Groups[3].Value;
        }

        // The slidings of the map's layers that look lists.
        static List<Vector2> Slidings(string look)
        {
            var slidings = new List<Vector2>();
            // Only the "map" line is searched, for each "x.xxx,y.yyy (" pair.
            foreach (Match match in Regex.Matches(Regex.Match(look, @"(?m)^map .*$").Value, @"(\d+\.\d+),(\d+\.\d+) \("))
            {
                slidings.Add(new Vector2(float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture)));
            }
            return slidings;
        }

        // A sliding as an offset from its place, -0.5..0.5 on each axis.
        static Vector2 Offset(Vector2 sliding)
        {
            // Wraps onto -0.5..0.5: 0.8 becomes -0.2, 0.3 stays 0.3.
            return new Vector2(Mathf.Repeat(sliding.x + 0.5f, 1f) - 0.5f, Mathf.Repeat(sliding.y + 0.5f, 1f) - 0.5f);
        }

        // A drag across the picture at 8 pixels a frame, held still before the release so that it does not run on.
        void Stroke(float dx, float dy)
        {
            // The stroke is centred on (640, 400).
            float x = 640f - dx / 2f, y = 400f - dy / 2f;
            // At 8 pixels a press: a 200-pixel drag takes 25 presses.
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(dx), Math.Abs(dy)) / 8f));
            // Four more presses at the end point hold it still.
            for (int i = 0; i <= steps + 4; i++)
            {
                float t = Math.Min(i, steps) / (float)steps;
                Run(string.Format(CultureInfo.InvariantCulture, "press {0} {1}", x + dx * t, y + dy * t));
            }
            Run("release");
        }

        // Drags the picture in play into place: all layers together (Sliding), or each layer chosen by its number key
        // and turned (MultiLayerYLocked), until it snaps in. The look's three decimals are coarser than the snap
        // (0.0005 on Sliding), so the slidings are read from the map; a pixel of drag slides 0.000228 (Sliding) or
        // turns -0.000186 (a layer); no drag starts while the layer snaps in, or it would choose another layer.
        void Solve()
        {
            BsGame game = UnityEngine.Object.FindObjectOfType<BsGame>();
            bool isSliding = game.ControlType == BsGame.ControlTypes.Sliding;
            for (int layer = 0; layer < (isSliding ? 1 : game.CurrentMap.Layers.Length); layer++)
            {
                if (!isSliding)
                {
                    Run("key Alpha" + (layer + 1));
                }
                BsMapLayer mapLayer = game.CurrentMap.Layers[layer];
                // At most 12 strokes a layer.
                for (int i = 0; i < 12 && game.Action == BsGame.Actions.GamePlay && !mapLayer.IsFitting && !mapLayer.IsLerpingToFit; i++)
                {
                    Vector2 offset = Offset(mapLayer.Sliding);
                    // Sliding drags against the offset; a layer's negative turn per pixel makes
                    // offset.x / 0.000186 drag the right way. An offset of 0.1 slides as about
                    // -439 pixels.
                    Vector2 drag = isSliding ? -offset / 0.000228f : new Vector2(offset.x / 0.000186f, 0f);
                    // Capped at ±400 by ±200 around (640, 400), so a stroke stays within 240..1040
                    // by 200..600 on the 1280 by 720 screen.
                    Stroke(Mathf.Clamp(drag.x, -800f, 800f), Mathf.Clamp(drag.y, -400f, 400f));
                    // The layer settles before its sliding is read again.
                    Run("frames 10");
                }
                // a layer snapping in flashes, then is held again; a number key pressed during the flash does not let
                // it go, and the two layers would then turn together: wait for the flash to end
                Run("frames 60");
            }
        }

        [Fact]
        public void LevelsArePlayedWithTheHintToTheEndOfThePackageWhoseTrophyUnlocksTheBonusLevels()
        {
            mHost = new GameHost();
            mHost.Start(DataPath);
            Run("until Warning");
            Run("tap 640 360");
            Assert.Contains("map: first-1", Run("until GamePlay"));
            Run("tap 640 96");

            // the hint shows after a while and moves the picture near its place
            string look = Run("look");
            // Waits up to 40 times 60 frames for the hint button.
            for (int i = 0; i < 40 && !look.Contains("GameProperties/HintButton"); i++)
            {
                Run("frames 60");
                look = Run("look");
            }
            // Before the hint the picture is more than 0.1 off its place.
            Assert.True(Offset(Slidings(look)[0]).magnitude > 0.1f, look);
            Run("tap " + At(look, "HintButton"));
            Run("frames 360");
            look = Run("look");
            Assert.True(Offset(Slidings(look)[0]).magnitude < 0.1f, look);

            // in place, the finished picture shows, the level is stored completed and NextLevel opens the next one
            Solve();
            Assert.Contains("action: CompleteWaitButtons", Run("until CompleteWaitButtons"));
            look = Run("look");
            Assert.Contains("sprite Game/colors", look);
            Assert.Contains("[first-1,Completed]", Prefs());
            Run("tap " + At(look, "NextLevel"));
            Assert.Contains("map: first-2", Run("until GamePlay"));

            Solve();
            Run("until CompleteWaitButtons");
            Run("tap 1216 48");
            Assert.Contains("map: first-3", Run("until GamePlay"));
            Solve();
            Run("until CompleteWaitButtons");

            // after the package's last level the lobby zooms into the completed package, whose panel gives the trophy
            Run("tap 1216 48");
            Assert.Contains("lobby: Zoomed", Run("until LobbyPlay"));
            Run("frames 60");
            look = Run("look");
            Assert.Contains("level  first-3 Completed current", look);
            Assert.Contains("[first,Completed,first-3]", Prefs());
            Assert.Contains("text   PackageComplete/Desc \"You got a new trophy.\"", look);
            Assert.Contains("text   PackageComplete/Trophy", look);
            Run("tap " + At(look, "PackageComplete/PlayButton"));
            Assert.Contains("lobby: Standby", Run("frames 120"));

            // the trophy stands in its place, and the bonus levels that it unlocks are played
            Run("tap " + At(Run("look"), "TrophiesButton"));
            Run("until Trophies");
            look = Run("look");
            Assert.Contains("sprite trophy-first", look);
            Assert.DoesNotContain("trophy-garden", look);
            Run("tap " + At(look, "TrophiesProperties/BackButton"));
            Run("until LobbyPlay");
            Run("frames 60");
            Run("tap 1216 360");
            Run("frames 60");
            Run("tap 1216 360");
            Run("frames 60");
            Run("tap " + At(Run("look"), "bonus-1"));
            Run("frames 60");
            Run("tap " + At(Run("look"), "bonus-1"));
            Assert.Contains("map: bonus-1", Run("until GamePlay"));
        }

        [Fact]
        public void GardenLayersAreChosenByTheirNumberKeyAndTurnedIntoPlace()
        {
            StartInLobby();
            Run("tap " + At(Run("look"), "garden-4"));
            Run("frames 60");
            Run("tap " + At(Run("look"), "garden-4"));
            Assert.Contains("map: garden-4 ", Run("until GamePlay"));
            Run("frames 60");
            List<Vector2> before = Slidings(Run("look"));
            Assert.Equal(3, before.Count);

            Run("key Alpha2");
            Stroke(200f, 0f);
            string look = Run("look");
            Assert.Contains("map    garden-4 MultiLayerYLocked", look);
            List<Vector2> after = Slidings(look);
            Assert.Equal(before[0], after[0]);
            Assert.NotEqual(before[1], after[1]);
            Assert.Equal(before[2], after[2]);

            Solve();
            Assert.Contains("action: CompleteWaitButtons", Run("until CompleteWaitButtons"));
            Assert.Contains("[garden-4,Completed]", Prefs());
        }

        [Fact]
        public void LobbyPagesToTheLockedCityWhichCanBeNeitherPlayedNorBought()
        {
            StartInLobby();
            string look = Run("look");
            Assert.Contains("level  myphotos-1 NotPlayed current at 109,376", look);
            Assert.DoesNotContain("city-1", look);

            Run("tap " + At(look, "NextPage"));
            Run("frames 60");
            Run("tap 1216 360");
            Run("frames 60");
            look = Run("look");
            Assert.DoesNotContain("myphotos-1", look);
            Assert.Contains("text   city/Name \"City\"", look);

            // tapping the locked package's levels opens nothing: no play, no shop, it stays locked
            Run("tap " + At(look, "city-1"));
            // Both taps use the point read before the first.
            Run("tap " + At(look, "city-1"));
            Assert.Contains("action: LobbyPlay  lobby: Standby", Run("frames 60"));
            look = Run("look");
            Assert.Contains("level  city-1 Locked", look);
            Assert.DoesNotContain("PlayButton", look);
            Assert.DoesNotContain("ShopButton", look);
            // The stored state keeps the package locked.
            Assert.Contains("[city,Locked,", Prefs());

            Run("tap " + At(look, "PrevPage"));
            Run("frames 60");
            Run("tap 64 360");
            Run("frames 200");
            Assert.Contains("level  myphotos-1 NotPlayed current at 109,376", Run("look"));
        }

        [Fact]
        public void SettingsKeepSoundAndMusicOffAndTheCheatResetsTheGame()
        {
            StartInLobby();
            Run("tap 64 672");
            Run("until Settings");
            Run("frames 30");
            // Sound, then Music: the buttons at 640 520 and 640 440.
            Run("tap 640 520");
            Run("tap 640 440");
            string look = Run("look");
            Assert.Contains("SettingsProperties/SoundButton off", look);
            Assert.Contains("SettingsProperties/MusicButton off", look);
            // Single taps do not open the cheat input.
            Assert.DoesNotContain("input  ", look);
            Run("tap 64 672");
            Run("until LobbyPlay");
            string prefs = Prefs();
            // Both volumes are stored as 0.
            Assert.Contains("User.0.SoundVolume\t0", prefs);
            Assert.Contains("User.0.MusicVolume\t0", prefs);

            Run("tap 64 672");
            Run("until Settings");
            Run("frames 30");
            // Sound x4, Music x4, ECO x4 open the cheat input; 23xreset wipes the game's data and quits
            foreach (string button in new[] { "640 520", "640 440", "640 280" })
            {
                for (int i = 0; i < 4; i++)
                {
                    Run("tap " + button);
                }
            }
            Assert.Contains("settings: Cheat", Run("frames 10"));
            Assert.Contains("input  SettingsProperties/CheatInput", Run("look"));
            Run("type 23xreset");
            Assert.True(EngineHost.QuitRequested);
            // The reset removed every user pref.
            Assert.DoesNotContain("User.0.", Prefs());
        }

        [Fact]
        public void TrophiesOpenAndCloseAndExitQuitsTheGame()
        {
            StartInLobby();
            Run("tap 1216 672");
            Assert.Contains("trophies: Standby", Run("until Trophies"));
            Run("frames 30");
            string look = Run("look");
            Assert.Contains("TrophiesProperties/TopText \"My trophies\"", look);
            Run("tap " + At(look, "TrophiesProperties/BackButton"));
            Assert.Contains("lobby: Standby", Run("until LobbyPlay"));
            Run("frames 30");

            Assert.False(EngineHost.QuitRequested);
            Assert.Contains("the game quit", Run("tap 64 48"));
            Assert.True(EngineHost.QuitRequested);
            Assert.True(mHost.IsQuitting);
        }

        [Fact]
        public void MyPhotosInsertsAPickedPictureAsAPlayableLevel()
        {
            StartInLobby();
            var picture = new Texture2D(64, 48, TextureFormat.RGBA32, false);
            var pixels = new Color32[64 * 48];
            for (int i = 0; i < pixels.Length; i++)
            {
                // A two-colour picture: left half red, right half blue.
                pixels[i] = i % 64 < 32 ? new Color32(220, 40, 40, 255) : new Color32(40, 60, 220, 255);
            }
            picture.SetPixels32(pixels);
            picture.Apply();
            string path = Path.Combine(DataPath, "photo.png");
            File.WriteAllBytes(path, picture.EncodeToPNG());

            Run("tap 1216 48");
            Run("frames 300");
            string look = Run("look");
            Assert.Contains("MyPhotosInsertButton \"Insert a photo\"", look);
            Assert.DoesNotContain("PlayButton", look);
            Run("pick " + path);
            // The button's point from the look before the pick is used.
            Run("tap " + At(look, "MyPhotosInsertButton"));
            Run("frames 120");
            look = Run("look");
            Assert.Contains("MyPhotosInsertButton \"Change photo\"", look);
            // The inserted picture is stored in the data folder.
            Assert.True(File.Exists(Path.Combine(DataPath, "myphotos.dat")));

            Run("tap " + At(look, "PlayButton"));
            Assert.Contains("map: myphotos-1", Run("until GamePlay"));
            Assert.Contains("map    myphotos-1 Sliding", Run("look"));
        }

        [Fact]
        public void ApplicationWithoutFocusIsPausedAndFreezesTheGameUntilTheFocusComesBack()
        {
            StartInLobby();
            Run("tap 64 672");
            Assert.Contains("  paused", Run("focus off"));
            // 300 frames later the fade has not finished: the game is frozen.
            Assert.Contains("action: LobbyToSettingsFadingOut", Run("frames 300"));

            Assert.DoesNotContain("paused", Run("focus on"));
            // The frame limit of 200 makes a stall show as "not reached".
            Assert.DoesNotContain("not reached", Run("until Settings 200"));
        }
    }
}
