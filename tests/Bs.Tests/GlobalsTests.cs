using System.Collections.Generic;
using Bs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Union.Common;
using Xunit;
using Performance = Bs.BsGlobals.PerformanceSettings;
using Platforms = Union.Common.Globals.Platforms;

namespace Bs.Tests
{
    /// <summary>Globals and PersistenceGlobals as a scene holds them, for the tests of the globals and of the persistence.</summary>
    public abstract class GlobalsEngine : Engine
    {
        /// <summary>
        /// Seconds per host step: 0.05 gives 20 steps a second, so Run(1f) steps 20 times.
        /// </summary>
        protected const float Frame = 0.05f;

        // The scene's first frame: Globals starts, picks its platform and loads the persistence.
        protected static BsPersistenceGlobals Boot(BsGlobals globals, BsPersistenceGlobals persistence)
        {
            // Both roots were built inactive so their fields could be set first; switching them on
            // wakes their components, and the single step is the frame in which Globals starts.
            globals.gameObject.SetActive(true);
            persistence.gameObject.SetActive(true);
            EngineHost.Step(Frame);
            return persistence;
        }

        protected static BsPersistenceGlobals Boot()
        {
            return Boot(NewGlobals(Platforms.Desktop), NewPersistence());
        }

        protected static void Run(float seconds)
        {
            // Seconds round to whole frames: 0.12 s is 2.4 frames, so 2 steps; 0.02 s is 0.4, so
            // no step at all.
            for (int i = Mathf.RoundToInt(seconds / Frame); i > 0; i--)
                EngineHost.Step(Frame);
        }
    }

    public class GlobalsTests : GlobalsEngine
    {
        [Fact]
        public void StartFindsGlobalsByTagPicksThePlatformAndLoadsThePersistence()
        {
            // Phone is the first child, so a Desktop result shows the pick goes by platform and
            // not by child order.
            var globals = NewGlobals(Platforms.Phone, Platforms.Desktop);
            var persistence = Boot(globals, NewPersistence());

            Assert.Same(globals, BsGlobals.Current);
            Assert.Equal(Platforms.Desktop, BsGlobals.PlatformGlobals.Platform);
            Assert.Same(persistence, BsGlobals.PersistenceGlobals);
            // The persistence loaded at boot counts this as the user's first run.
            Assert.Equal(1, BsGlobals.Prefs.CurrentUser.GameRunNumber);
            Assert.Contains(Logged, line => line.StartsWith("Globals: Detected platform:: sys:Desktop"));
        }

        [Theory]
        [InlineData(RuntimePlatform.WindowsPlayer, 1280, 720, Platforms.NotSelected, Platforms.Desktop)]
        [InlineData(RuntimePlatform.WebGLPlayer, 1280, 720, Platforms.NotSelected, Platforms.Browser)]
        [InlineData(RuntimePlatform.Android, 1280, 720, Platforms.NotSelected, Platforms.Tablet)]
        [InlineData(RuntimePlatform.IPhonePlayer, 400, 300, Platforms.NotSelected, Platforms.Phone)]
        [InlineData(RuntimePlatform.WindowsPlayer, 1280, 720, Platforms.Phone, Platforms.Phone)]
        public void PlatformComesFromTheDeviceAndItsDisplayInchesOrTheOverride(RuntimePlatform device, int width, int height, Platforms use, Platforms expected)
        {
            EngineHost.Platform = device;
            EngineHost.SetScreen(width, height); // at 96 dpi: 15.3 inches, or 5.2 (a tablet from 6)
            // There is a child for every platform, so whichever platform is detected has its
            // globals.
            var globals = NewGlobals(Platforms.Phone, Platforms.Tablet, Platforms.Desktop, Platforms.Browser);
            // NotSelected lets the device and screen decide; the last data row forces Phone on a
            // Windows player.
            globals.xUsePlatform = use;
            Boot(globals, NewPersistence());

            Assert.Equal(expected, Globals.Platform);
            Assert.Equal(expected, Globals.PlatformGlobals.Platform);
            Assert.Equal(expected == Platforms.Phone || expected == Platforms.Tablet, Globals.IsMobile);
            Assert.Equal(expected == Platforms.Tablet, Globals.IsTablet);
            Assert.Equal(expected == Platforms.Phone, Globals.IsPhone);
        }

        [Fact]
        public void WithoutGlobalsForThePlatformTheStartThrows()
        {
            // There is no Desktop child; reading Globals.Current after switching on is where the
            // missing platform surfaces as an exception.
            NewGlobals(Platforms.Phone, Platforms.Tablet).gameObject.SetActive(true);

            var e = Assert.Throws<UnityException>(() => Globals.Current);
            Assert.StartsWith("There is no platform dependent globals for this platform:Desktop", e.Message);
        }

        [Fact]
        public void TheHighestOrderedQualityWithinTheLimitsIsPicked()
        {
            EngineHost.SetScreen(1280, 720);
            var globals = NewGlobals(Platforms.Desktop);
            // With the 1280 by 720 screen, the test expects "medium" (order 2) to win over the
            // higher orders, whose limits or names rule them out. Its Half texture quality then
            // gives a divider of 2.
            globals.GetComponentInChildren<PlatformGlobals>(true).Qualities = new[]
            {
                new PlatformGlobalsQuality { QualityName = "Ultra", Order = 4, ScreenWidth = 1920 },
                new PlatformGlobalsQuality { QualityName = "High", Order = 3, VideoMemoryMinimum = 4096 },
                new PlatformGlobalsQuality { QualityName = "NotInSettings", Order = 9 },
                new PlatformGlobalsQuality { QualityName = "medium", Order = 2, ScreenWidth = 1280, QualityOnTexture = PlatformGlobalsQuality.QualityOnTextures.Half },
                new PlatformGlobalsQuality { QualityName = "Low", Order = 1 },
            };
            Boot(globals, NewPersistence());

            Assert.Equal("medium", Globals.PlatformQuality.QualityName);
            Assert.Equal(2, Globals.PlatformQualityTextureDivider);
        }

        [Fact]
        public void OnePersistenceIsKeptOutsideTheGlobalsAndOutlivesTheScene()
        {
            // The empty scene gives LoadScene a target to switch to.
            EngineHost.RegisterScene("next", () => { });
            var globals = NewGlobals(Platforms.Desktop);
            // A second persistence nested under the globals: after boot only one tagged
            // persistence may remain, and it must sit at the root.
            var inside = NewPersistence();
            inside.transform.SetParent(globals.transform, false);
            var persistence = Boot(globals, NewPersistence());
            var kept = BsGlobals.PersistenceGlobals;
            // A further frame gives the duplicate's removal time to land before the tagged objects
            // are counted.
            EngineHost.Step(Frame);

            Assert.Single(GameObject.FindGameObjectsWithTag("PersistenceGlobals"));
            // XOR: the kept persistence is exactly one of the two, either is accepted.
            Assert.True(kept == persistence ^ kept == inside);
            Assert.Null(kept.transform.parent);

            SceneManager.LoadScene("next");
            EngineHost.Step(Frame);
            // Unity's equality makes a destroyed object compare equal to null, so this checks that
            // the scene change removed the globals while the kept persistence survived.
            Assert.True(globals == null);
            Assert.False(kept == null);
            Assert.Same(kept.gameObject, GameObject.FindGameObjectWithTag("PersistenceGlobals"));
        }

        [Fact]
        public void LevelSourcesLoadFromResourcesByPlatformSuffixAndIndex()
        {
            var globals = NewGlobals(Platforms.Desktop);
            globals.GetComponentInChildren<PlatformGlobals>(true).LevelSuffix = "-desk";
            var persistence = NewPersistence();
            persistence.LevelSourcePathAndPrefix = "Levels/Level";
            Boot(globals, persistence);
            // The resource path is prefix, platform suffix and index: "Levels/Level" + "-desk" +
            // "2".
            LevelPrefab("Levels/Level-desk2", 2);
            // This source sits at index 3 but says 5, so GetLevel(3) throws "Wrong indexed".
            LevelPrefab("Levels/Level-desk3", 5);
            // A prefab without a LevelSource, so GetLevel(4) throws "Wrong typed"; 7 is not
            // registered and -1 is out of range, and both give null.
            EngineHost.RegisterResource("Levels/Level-desk4", Prefab("not a level"));

            var level = globals.GetLevel(2);
            Assert.Equal(2, level.Index);
            // The second request for the same index returns the same object.
            Assert.Same(level, globals.GetLevel(2));
            Assert.Null(globals.GetLevel(7));
            Assert.Null(globals.GetLevel(-1));
            Assert.StartsWith("Wrong indexed source of level", Assert.Throws<UnityException>(() => globals.GetLevel(3)).Message);
            Assert.StartsWith("Wrong typed source of level", Assert.Throws<UnityException>(() => globals.GetLevel(4)).Message);
        }

        /// <summary>
        /// Marked as a prefab so that the host treats it as a loadable asset rather than a live
        /// scene object.
        /// </summary>
        static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            EngineHost.MarkAsPrefab(prefab);
            return prefab;
        }

        static void LevelPrefab(string path, int index)
        {
            var prefab = Prefab(path);
            prefab.AddComponent<LevelSource>().Index = index;
            EngineHost.RegisterResource(path, prefab);
        }

        #region frame-rate arbitration

        // A party that asks BsGlobals for a performance, as BsGame does: it sets its frame rate when it gets it.
        class Party : BsPerformanceListener
        {
            public bool IsAccepting = true;
            public int FrameRate = 30;
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// The party's answer: false refuses the change, which leaves the request queued.
            /// </summary>
            public bool OnPerformanceIsChanging(Performance newPerformance)
            {
                Calls.Add("changing " + newPerformance);
                return IsAccepting;
            }

            /// <summary>
            /// On receiving the performance the party sets its own frame rate, which is what the
            /// tests read back from Application.targetFrameRate.
            /// </summary>
            public void OnPerformanceIsChanged(Performance newPerformance)
            {
                Calls.Add("changed " + newPerformance);
                BsGlobals.Current.SetFrameRate(this, FrameRate);
            }

            public void OnPerformanceIsTerminated()
            {
                Calls.Add("terminated");
            }
        }

        [Fact]
        public void MapBuildingTakesThePerformanceAtSixtyAndGivesItBack()
        {
            Boot();
            var globals = BsGlobals.Current;
            var game = new Party();
            var map = Make<BsMap>();

            // With no current holder the party is given the performance at once: "changed" with no
            // "changing", and its 30 frames a second switch vSync off.
            Assert.True(globals.SetPerformance(game, Performance.LobbyNormal));
            Assert.Equal((0, 30), (QualitySettings.vSyncCount, Application.targetFrameRate));

            // The map takes over: the game is asked ("changing"), accepts and is told
            // "terminated", and its LobbyNormal waits as the next performance while building runs
            // at 60.
            Assert.True(globals.SetPerformance(map, Performance.BuildingBlobs));
            Assert.Equal(Performance.BuildingBlobs, globals.CurrentPerformance);
            Assert.Equal(Performance.LobbyNormal, globals.NextPerformance);
            Assert.Equal(60, Application.targetFrameRate);

            // Finishing hands LobbyNormal back to the game, which sets 30 again.
            globals.FinishPerformance(map);
            Assert.Equal(Performance.LobbyNormal, globals.CurrentPerformance);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Equal(new[] { "changed LobbyNormal", "changing BuildingBlobs", "terminated", "changed LobbyNormal" }, game.Calls);
        }

        [Fact]
        public void ARefusingCurrentPartyQueuesTheNextUntilItFinishes()
        {
            Boot();
            var globals = BsGlobals.Current;
            var game = new Party { IsAccepting = false };
            var other = new Party { FrameRate = 20 };
            globals.SetPerformance(game, Performance.GameNormal);

            // The refusing holder keeps GameNormal; the other party is queued, gets no call, and
            // cannot set a frame rate it does not hold.
            Assert.False(globals.SetPerformance(other, Performance.BuildingBlobs));
            Assert.Equal(Performance.GameNormal, globals.CurrentPerformance);
            Assert.Equal(Performance.BuildingBlobs, globals.NextPerformance);
            Assert.False(globals.SetFrameRate(other, 20));
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Empty(other.Calls);

            // When the holder finishes, the queued party receives the performance and sets its 20.
            globals.FinishPerformance(game);
            Assert.Equal(Performance.BuildingBlobs, globals.CurrentPerformance);
            Assert.Equal(20, Application.targetFrameRate);
            Assert.Equal(new[] { "changed BuildingBlobs" }, other.Calls);

            // a queued party that finishes first just leaves the queue
            other.IsAccepting = false;
            // Now other refuses, so game's GameIdle request is queued behind it.
            Assert.False(globals.SetPerformance(game, Performance.GameIdle));
            globals.FinishPerformance(game);
            // With both gone, no performance remains, and game never got GameIdle.
            globals.FinishPerformance(other);
            Assert.Equal(Performance.NotSelected, globals.CurrentPerformance);
            Assert.DoesNotContain("changed GameIdle", game.Calls);
        }

        [Fact]
        public void FrameRatesSwitchVSyncOffAndOnlyTheForcedOneIgnoresTheNoFrameRatesFlag()
        {
            Boot();
            var globals = BsGlobals.Current;
            var game = new Party();
            // With vSync on, the current rate reads 60 rather than the target frame rate.
            QualitySettings.vSyncCount = 1;
            Assert.Equal(60, globals.CurrentFramerate);

            globals.SetPerformance(game, Performance.LobbyIdle);
            Assert.True(globals.SetFrameRate(game, 45));
            Assert.Equal((0, 45), (QualitySettings.vSyncCount, Application.targetFrameRate));
            // A rate of 0 becomes -1, the engine's no-limit value.
            Assert.True(globals.SetFrameRate(game, 0));
            Assert.Equal(-1, Application.targetFrameRate);

            globals.xNoFrameRates = true;
            Assert.False(globals.SetFrameRate(game, 30));
            Assert.Equal(-1, Application.targetFrameRate);
            // The forced setter ignores xNoFrameRates that blocks SetFrameRate above.
            Assert.True(globals.xSetFrameRate(30));
            Assert.Equal(30, globals.CurrentFramerate);
        }

        #endregion
    }
}
