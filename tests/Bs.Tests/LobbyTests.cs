/*
 * Tests of the lobby catalogue and the game info, run on a scene whose globals and persistence
 * objects are built inactive. Packages and their levels are added as child nodes of the lobby
 * before Run activates the scene and steps one frame. During that frame the lobby reads its
 * children into packages and levels. NextRun resets the engine host and the log and builds a fresh
 * scene, so a second Run shows what the first run saved to prefs and how it is merged with a
 * changed catalogue. Each test calls Package before Run, since the lobby reads its children only
 * on load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bs;
using UnityEngine;
using Union.Common;
using Xunit;
using Types = Bs.BsPackageInfo.Types;
using PackageStates = Bs.BsPackageInfo.States;
using LevelStates = Bs.BsLevelInfo.States;

namespace Bs.Tests
{
    /// <summary>The game's data as BsPersistenceGlobals holds it: the game info and the lobby catalogue.</summary>
    public class LobbyTests : Engine
    {
        /// <summary>
        /// The two objects are kept only so Run can switch them on. mLobby is the lobby component
        /// that Package hangs its packages under, and it is replaced by each Scene call.
        /// </summary>
        GameObject mGlobals, mPersistence;
        BsLobbyInfo mLobby;

        public LobbyTests()
        {
            // xUnit makes a new instance for each test, so every test starts from its own inactive
            // scene.
            Scene();
        }

        // The objects of the main scene the data needs, inactive until Run: Globals with the desktop platform and
        // PersistenceGlobals with the game info and an empty lobby.
        void Scene()
        {
            mGlobals = NewGlobals(Globals.Platforms.Desktop).gameObject;

            var persistence = NewPersistence();
            mPersistence = persistence.gameObject;
            // GameInfo and LobbyInfo are child nodes of the persistence object, and the components
            // are handed to it directly.
            persistence.GameInfo = Node("GameInfo", mPersistence.transform).AddComponent<BsGameInfo>();
            persistence.LobbyInfo = mLobby = Node("LobbyInfo", mPersistence.transform).AddComponent<BsLobbyInfo>();
        }

        // A package of locked levels "<id>-1".."<id>-<levels>" in the lobby.
        BsPackageInfo Package(string id, Types type, PackageStates state, int levels = 3)
        {
            // Package nodes become children of the lobby in call order, which is the order the
            // lobby later lists them in: garden before trophies in the catalogue test.
            var package = Node(id, mLobby.transform).AddComponent<BsPackageInfo>();
            package.PackageID = id;
            package.Type = type;
            package.State = state;
            // Levels are numbered from 1, so levels = 3 gives "<id>-1", "<id>-2" and "<id>-3".
            // With levels = 0 the package has no level children.
            for (int i = 1; i <= levels; i++)
            {
                // The node name and LevelID start equal. The duplicate test changes only LevelID,
                // which shows the lobby goes by the ID and not the node name.
                var level = Node(id + "-" + i, package.transform).AddComponent<BsLevelInfo>();
                level.LevelID = id + "-" + i;
                // Every level starts locked, so any other state seen after RefreshByUserPrefs was
                // set by the lobby.
                level.State = LevelStates.Locked;
            }
            return package;
        }

        // Switches the scene on and runs its first frame: the globals load the persistence, which loads the lobby.
        BsLobbyInfo Run()
        {
            mGlobals.SetActive(true);
            mPersistence.SetActive(true);
            EngineHost.Step(0.02f);
            // An exception inside the frame is logged rather than thrown out of Step. Without this
            // check, a failed load would only show up later as an unrelated assertion.
            Assert.DoesNotContain(Logged, line => line.StartsWith("Exception"));
            return mLobby;
        }

        // The same scene started again on the same data folder, as the next run of the game.
        void NextRun()
        {
            // The log is cleared so the next Run checks only the new run's lines. Scene then
            // builds new objects and a new mLobby, so packages made before this call are no longer
            // part of the lobby.
            EngineHost.Reset();
            Logged.Clear();
            Scene();
        }

        static BsLevelInfo Level(BsPackageInfo package, int number)
        {
            // number is 1-based and is read as the child index, so this relies on Package giving
            // levels as the package's only children, in order.
            return package.transform.GetChild(number - 1).GetComponent<BsLevelInfo>();
        }

        static LevelStates[] States(BsPackageInfo package)
        {
            // Reads package.Levels, the array the lobby builds at load. It therefore misses levels
            // dropped on load: the NotLoaded trophy level leaves 2 of 3.
            return package.Levels.Select(level => level.State).ToArray();
        }

        /// <summary>
        /// IsHelp is true while a help has not been shown yet. SetHelp marks it and returns true
        /// only the first time. Another mask stays untouched, the mark survives a saved restart,
        /// and ClearAllHelps makes it showable again.
        /// </summary>
        [Fact]
        public void HelpIsShownOnceAndRemembered()
        {
            Run();
            var info = BsGlobals.GameInfo;
            Assert.True(info.IsHelp(BsGameInfo.HelpMasks.ControlNextLevel));
            Assert.True(info.SetHelp(BsGameInfo.HelpMasks.ControlNextLevel));
            Assert.False(info.SetHelp(BsGameInfo.HelpMasks.ControlNextLevel));
            Assert.False(info.IsHelp(BsGameInfo.HelpMasks.ControlNextLevel));
            Assert.True(info.IsHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial));
            // Without this Save the mark would not reach the next run, and the check after NextRun
            // would fail.
            BsPersistenceGlobals.CurrentPrefs.Save();

            NextRun();
            Run();
            info = BsGlobals.GameInfo;
            Assert.False(info.IsHelp(BsGameInfo.HelpMasks.ControlNextLevel));
            info.ClearAllHelps();
            Assert.True(info.IsHelp(BsGameInfo.HelpMasks.ControlNextLevel));
        }

        [Fact]
        public void HelpsFrom30OnAreKeptInTheSecondMask()
        {
            Run();
            var info = BsGlobals.GameInfo;
            var user = BsPersistenceGlobals.CurrentUserPrefs;
            // NotDefined is stored in TooltipsMask2 while TooltipsMask stays 0. Reading it back
            // and ClearAllHelps both work on the second mask too.
            Assert.True(info.SetHelp(BsGameInfo.HelpMasks.NotDefined));
            Assert.Equal(0, user.TooltipsMask);
            Assert.NotEqual(0, user.TooltipsMask2);
            Assert.False(info.IsHelp(BsGameInfo.HelpMasks.NotDefined));
            Assert.True(info.IsHelp(BsGameInfo.HelpMasks.ControlSlidingTutorial));
            info.ClearAllHelps();
            Assert.True(info.IsHelp(BsGameInfo.HelpMasks.NotDefined));
        }

        [Fact]
        public void LobbyBuildsItsPackagesAndLevelsFromItsChildren()
        {
            Package("garden", Types.Free, PackageStates.Playable);
            var trophies = Package("trophies", Types.Trophy, PackageStates.Playable);
            // Level 1 ties trophies to garden, and level 2 names a package that does not exist.
            // Level 3 is NotLoaded, so the lobby leaves it out of Levels and GetLevel.
            Level(trophies, 1).TrophyPackageID = "garden";
            Level(trophies, 2).TrophyPackageID = "gone";
            Level(trophies, 3).State = LevelStates.NotLoaded;
            var lobby = Run();

            Assert.Equal(new[] { "garden", "trophies" }, lobby.Packages.Select(package => package.PackageID));
            Assert.Equal("garden", lobby.FirstPackageID);
            var garden = lobby.GetPackage("garden");
            Assert.Equal(new[] { "garden-1", "garden-2", "garden-3" }, garden.Levels.Select(level => level.LevelID));
            Assert.Same(garden, lobby.GetLevel("garden-2").Package);
            Assert.Equal(2, trophies.Levels.Length);
            Assert.Null(lobby.GetLevel("trophies-3"));
            Assert.True(garden.HasTrophyLevels);
            Assert.Same(trophies, garden.TrophyLevelsFirstPackage);
            // An unknown TrophyPackageID reads back as null after load.
            Assert.Null(lobby.GetLevel("trophies-2").TrophyPackageID);
            // NextPackage follows the lobby's child order and returns null after the last package.
            Assert.Same(trophies, lobby.NextPackage("garden"));
            Assert.Null(lobby.NextPackage("trophies"));
        }

        [Fact]
        public void DuplicateIDsStopTheLobbyLoading()
        {
            Package("garden", Types.Free, PackageStates.Playable);
            Package("garden", Types.Free, PackageStates.Locked);
            // LoadComponent is called directly on the still inactive lobby, so the exception is
            // thrown here instead of being logged during a frame.
            Assert.Contains("package ID", Assert.Throws<UnityException>(() => mLobby.LoadComponent()).Message);

            // The second case starts over, so the lobby holds no duplicate packages and only the
            // clash of city's second level with "garden-1" remains.
            NextRun();
            Package("garden", Types.Free, PackageStates.Playable);
            Level(Package("city", Types.Free, PackageStates.Playable), 2).LevelID = "garden-1";
            Assert.Contains("level ID", Assert.Throws<UnityException>(() => mLobby.LoadComponent()).Message);
        }

        [Fact]
        public void LevelsAreUnlockedByTheTypeOfTheirPackage()
        {
            Package("myphotos", Types.MyPhotos, PackageStates.Locked, 2);
            var category = Package("category", Types.Category, PackageStates.Locked, 2);
            var greetings = Package("greetings", Types.Greetings, PackageStates.Locked, 7);
            var free = Package("free", Types.Free, PackageStates.Playable, 2);
            var locked = Package("locked", Types.Free, PackageStates.Locked, 2);
            var subscription = Package("subscription", Types.Subscription, PackageStates.Playable, 2);
            var completed = Package("completed", Types.Free, PackageStates.Completed, 2);
            var lobby = Run();
            // Each package type decides its level states. Locked MyPhotos and Category packages
            // open all their levels, and the Category package itself turns Playable. Greetings
            // opens its first five of seven levels. A locked Free package stays locked, a Playable
            // Subscription package keeps its levels locked, and a Completed package completes
            // them. The current package becomes category.
            lobby.RefreshByUserPrefs();

            // Short names keep each expected array aligned with the package's level order.
            LevelStates n = LevelStates.NotPlayed, l = LevelStates.Locked, c = LevelStates.Completed;
            Assert.Equal(new[] { n, n }, States(lobby.GetPackage("myphotos")));
            Assert.Equal(PackageStates.Playable, category.State);
            Assert.Equal(new[] { n, n }, States(category));
            Assert.Equal(new[] { n, n, n, n, n, l, l }, States(greetings));
            Assert.Equal(new[] { n, n }, States(free));
            Assert.Equal(new[] { l, l }, States(locked));
            Assert.Equal(new[] { l, l }, States(subscription));
            Assert.Equal(new[] { c, c }, States(completed));
            Assert.Equal("category", lobby.CurrentPackageID);
        }

        [Fact]
        public void TrophyLevelsUnlockOnceTheirPackageIsCompleted()
        {
            var garden = Package("garden", Types.Free, PackageStates.Playable, 2);
            var trophies = Package("trophies", Types.Trophy, PackageStates.Playable, 2);
            Level(trophies, 1).TrophyPackageID = "garden";
            var lobby = Run();
            lobby.RefreshByUserPrefs();
            // The trophy level tied to garden stays locked while garden is only Playable. The
            // untied one is NotPlayed at once.
            Assert.Equal(new[] { LevelStates.Locked, LevelStates.NotPlayed }, States(trophies));
            Assert.True(trophies.IsAnyLevelLockedByTrophy());

            // Completing garden completes both its levels and unlocks the trophy level that
            // depends on it, without another refresh.
            lobby.StorePackage(garden, PackageStates.Completed);
            Assert.Equal(new[] { LevelStates.Completed, LevelStates.Completed }, States(garden));
            Assert.Equal(new[] { LevelStates.NotPlayed, LevelStates.NotPlayed }, States(trophies));
        }

        [Fact]
        public void CompletedLevelIsPlayedAgainOnlyWithReplayButMyPhotos()
        {
            var photos = Package("myphotos", Types.MyPhotos, PackageStates.Playable, 1);
            var garden = Package("garden", Types.Free, PackageStates.Completed, 1);
            var lobby = Run();
            lobby.RefreshByUserPrefs();
            lobby.StoreLevel(photos.Levels[0], LevelStates.Completed);

            // A level of a completed Free package is playable again only with IsReplay, while a
            // completed MyPhotos level stays playable either way.
            BsPersistenceGlobals.CurrentUserPrefs.IsReplay = false;
            Assert.False(garden.Levels[0].IsPlayable());
            Assert.True(photos.Levels[0].IsPlayable());
            BsPersistenceGlobals.CurrentUserPrefs.IsReplay = true;
            Assert.True(garden.Levels[0].IsPlayable());
        }

        [Fact]
        public void SavedProgressIsMergedWithTheCatalogueOnTheNextRun()
        {
            Package("garden", Types.Free, PackageStates.Playable);
            Package("city", Types.Free, PackageStates.Locked, 2);
            var lobby = Run();
            lobby.RefreshByUserPrefs();
            lobby.StoreLevel(lobby.GetLevel("garden-1"), LevelStates.Completed);
            lobby.StoreContinue(BsLobbyInfo.ContinueSelections.Level, lobby.GetLevel("garden-2"));
            // Saves garden-1 as completed and the continue selection on garden-2 for the next run.
            lobby.Save();

            // the next version of the catalogue opens the city
            NextRun();
            var garden = Package("garden", Types.Free, PackageStates.Playable);
            var city = Package("city", Types.Free, PackageStates.Playable, 2);
            // The new run's packages are new objects. The result shows saved level states kept for
            // garden, city opened by the catalogue with its new state written to the user prefs,
            // and the continue level restored as CurrentLevel.
            lobby = Run();
            lobby.RefreshByUserPrefs();
            Assert.Equal(new[] { LevelStates.Completed, LevelStates.NotPlayed, LevelStates.NotPlayed }, States(garden));
            Assert.Equal(new[] { LevelStates.NotPlayed, LevelStates.NotPlayed }, States(city));
            Assert.Equal(PackageStates.Playable, BsPersistenceGlobals.CurrentUserPrefs.SeekPackageInfo("city").State);
            Assert.Equal(BsLobbyInfo.ContinueSelections.Level, lobby.ContinueSelection);
            Assert.Same(lobby.GetLevel("garden-2"), lobby.CurrentLevel);
        }

        [Fact]
        public void GreetingsAreShuffledByTheOrderingSeed()
        {
            string[] Order(int seed)
            {
                // Each call is a fresh run, and the seed is written to PlayerPrefs before the
                // lobby loads.
                NextRun();
                PlayerPrefs.SetInt("OrderingSeed", seed);
                // a new process: the seed is read once
                typeof(BsPackageInfo).GetField("OrderingSeed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
                var greetings = Package("greetings", Types.Greetings, PackageStates.Playable, 8);
                Run();
                return greetings.Levels.Select(level => level.LevelID).ToArray();
            }

            var order = Order(7);
            // Sorting the IDs as strings gives greetings-1 to greetings-8 in number order, since
            // all eight numbers are single digits. This checks that the order is a permutation
            // with nothing lost or repeated.
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "greetings-" + i), order.OrderBy(id => id));
            Assert.Equal(order, Order(7));
            Assert.NotEqual(order, Order(8));
        }
    }
}
