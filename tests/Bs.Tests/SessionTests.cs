/*
 * Tests that drive scene and session components through EngineHost, stepping frames by hand and
 * then checking the state the components expose. The first two facts use a plain Scene to check
 * pausing and time scale, and how items enter and leave. The session facts each call Build once at
 * the start. Build fills the shared fields mCamera, mBoard and mSession, registers a level prefab,
 * runs the caller's fill while the board object is inactive, and then steps one frame. Board
 * records every action its SessionScene processes, so a fact can compare the exact sequence. Item
 * and Place are helpers for filtered items and linked places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Union.Common;
using Union.Session;
using Union.Visuals;
using UnityEngine;
using Xunit;
using Actions = Union.Session.SessionScene.Actions;
using Object = UnityEngine.Object;

namespace Bs.Tests
{
    public class SessionTests : Engine
    {
        /// <summary>
        /// Empty Item subclasses, so GetItemsOf&lt;T&gt; can be checked against a concrete type.
        /// </summary>
        class Crate : Item { }
        class Barrel : Item { }

        /// <summary>
        /// Application pause and focus loss each stop time on their own. The time scale goes back
        /// to 1 only after both have cleared, and PauseCounter still reads 1 even though the two
        /// overlapped.
        /// </summary>
        [Fact]
        public void ScenePausesTimeOnlyWhileTheApplicationIsPausedOrUnfocused()
        {
            var scene = Make<Scene>();
            // Every scene in this file turns this off before its first frame, Build included.
            scene.xFollowPause = false;
            // The first Step starts the scene; only after it are IsStarted and a time scale of 1
            // expected.
            EngineHost.Step(0.02f);
            Assert.True(scene.IsStarted);
            Assert.Equal(1f, Time.timeScale);

            EngineHost.SendApplicationPause(true);
            Assert.True(scene.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            // Focus is lost before the pause is released, so releasing the pause leaves time at 0
            // until focus comes back.
            EngineHost.SendApplicationFocus(false);
            EngineHost.SendApplicationPause(false);
            Assert.Equal(0f, Time.timeScale);
            EngineHost.SendApplicationFocus(true);
            Assert.False(scene.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(1, scene.PauseCounter);

            // an item's pause counts for the scene but keeps time running; a slower scene slows time
            scene.PauseByItem(null);
            Assert.True(scene.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            scene.UnpauseByItem(null);
            Assert.False(scene.IsPaused);
            // An unpause with no matching item pause throws, so PauseByItem and UnpauseByItem
            // calls must be balanced.
            Assert.Throws<UnityException>(() => scene.UnpauseByItem(null));
            // On an unpaused scene, TimeScale is written straight through to Time.timeScale.
            scene.TimeScale = 0.5f;
            Assert.Equal(0.5f, Time.timeScale);
        }

        [Fact]
        public void SceneEntersItsItemsAndExitsOrDestroysThem()
        {
            var scene = Make<Scene>();
            scene.xFollowPause = false;
            // The items are plain children made before the first frame. The count of 3 after the
            // Step shows the scene gathers its child items when it starts.
            var crates = new[] { World.Child<Crate>(scene.transform, "crate1"), World.Child<Crate>(scene.transform, "crate2") };
            var barrel = World.Child<Barrel>(scene.transform, "barrel");
            EngineHost.Step(0.02f);

            Assert.Equal(3, scene.ItemsNumber);
            // Both sides are sorted by name, because the order GetItemsOf returns is not part of
            // what is tested.
            Assert.Equal(crates.OrderBy(c => c.name), scene.GetItemsOf<Crate>().OrderBy(c => c.name));
            Assert.Equal(3, scene.GetItemsOf<Item>().Length);
            Assert.All(scene.GetItemsOf<Item>(), item => Assert.Same(scene, item.GetScene()));

            // ExitItem clears the item's scene and leaves the other two registered.
            scene.ExitItem(crates[0]);
            Assert.Null(crates[0].GetScene());
            Assert.Equal(new Item[] { crates[1], barrel }.OrderBy(i => i.name), scene.GetItemsOf<Item>().OrderBy(i => i.name));

            // an item from outside is moved into the scene's item container
            var outsider = Make<Barrel>("outsider");
            scene.EnterItemAsChild(outsider);
            Assert.Same(scene, outsider.GetScene());
            // The entered item hangs two levels down: under its Container, whose parent is the
            // scene transform.
            Assert.Same(outsider.Container.transform, outsider.transform.parent);
            Assert.Same(scene.transform, outsider.transform.parent.parent);
            Assert.Equal(2, scene.GetItemsOf<Barrel>().Length);

            // Turning the scene off deactivates its items in the hierarchy, and turning it on
            // brings them back.
            scene.DisableScene();
            Assert.False(outsider.gameObject.activeInHierarchy);
            scene.EnableScene();
            Assert.True(outsider.gameObject.activeInHierarchy);

            // Unity's Object.Destroy is deferred to the end of the frame, so a Step is needed
            // before the destroyed items compare equal to null.
            scene.DestroyAllItems();
            EngineHost.Step(0.02f);
            Assert.Equal(0, scene.ItemsNumber);
            Assert.True(barrel == null && outsider == null && crates[1] == null);
            Assert.Throws<UnityException>(() => scene.EnterItemAsChild(crates[0]));
        }

        #region session scene and session

        /// <summary>
        /// Concrete SessionItem and SessionItemSlice types for the session facts to create.
        /// </summary>
        class Token : SessionItem { }
        class Spot : SessionItemSlice { }

        /// <summary>
        /// A SessionScene that hands back every action unchanged, so recording it does not alter
        /// the scene's flow.
        /// </summary>
        class Board : SessionScene
        {
            /// <summary>
            /// Actions in the order the scene processed them, duplicates included.
            /// </summary>
            public List<Actions> Seen = new List<Actions>();
            protected override Actions OnSessionIsProcessingAction(Actions action)
            {
                Seen.Add(action);
                return action;
            }
        }

        /// <summary>
        /// Set by Build and read by the fact that called it.
        /// </summary>
        OrthoCamera mCamera;
        Board mBoard;
        Session mSession;

        // Globals with the camera and its fader, the game's persistence, the level source "Levels/level0" (filled by
        // level) and a Board scene holding a session (filled by fill), then the first frame
        void Build(Action<Session> fill, Action<SessionLevelSource> level = null)
        {
            mCamera = World.Globals();
            mCamera.FaderSprite = World.Child<FaderSprite>(mCamera.transform, "fader");
            World.Persistence().LevelSourcePathAndPrefix = "Levels/level";

            // The resource path is the persistence prefix "Levels/level" with 0 appended. The
            // level callback runs on the prefab before it is registered.
            var levelObject = new GameObject("level");
            EngineHost.MarkAsPrefab(levelObject);
            var levelSource = levelObject.AddComponent<SessionLevelSource>();
            level?.Invoke(levelSource);
            EngineHost.RegisterResource("Levels/level0", levelObject);

            var sceneObject = new GameObject("board");
            // Components on an inactive object do not awake. Board and Session therefore start
            // only after fill has added their children, once the object is switched on.
            sceneObject.SetActive(false);
            mBoard = sceneObject.AddComponent<Board>();
            mBoard.xFollowPause = false;
            mBoard.GeneralRandomList = sceneObject.AddComponent<RandomList>();
            mSession = World.Child<Session>(sceneObject.transform, "session");
            mSession.Name = "main";
            fill(mSession);
            sceneObject.SetActive(true);
            // One frame is enough for the facts to find the level and session loaded.
            EngineHost.Step(0.02f);
        }

        /// <summary>
        /// Passes filters through as given: a comma-separated list of names, which
        /// SessionKeepsItsItemsByNameAndFilter shows is matched regardless of case and surrounding
        /// spaces.
        /// </summary>
        static T Item<T>(Transform parent, string name, string filters = null) where T : SessionItem
        {
            var item = World.Child<T>(parent, name);
            item.Filters = filters;
            return item;
        }

        /// <summary>
        /// FilterPlace is the place's own name and FilterNext names the next place, which the
        /// session resolves into Next. The x position and a scale of 9 are what
        /// TweenCameraGlidesToTheNextPlace reads back as camera position and view height.
        /// </summary>
        static SessionPlace Place(Transform parent, string name, string next, float x)
        {
            var place = Item<SessionPlace>(parent, name);
            place.FilterPlace = name;
            place.FilterNext = next;
            place.transform.position = new Vector3(x, 0f, 0f);
            place.transform.localScale = new Vector3(9f, 9f, 1f);
            return place;
        }

        /// <summary>
        /// During Build's single frame the scene goes Loading, Start, then Iddle twice, which
        /// leaves the session Loaded with the registered level source.
        /// </summary>
        [Fact]
        public void SessionSceneLoadsItsLevelAndSessionsThenIdles()
        {
            Build(session => Item<Token>(World.Node("items", session.transform).transform, "token"));

            Assert.Equal(new[] { Actions.Loading, Actions.Start, Actions.Iddle, Actions.Iddle }, mBoard.Seen);
            Assert.Equal(Actions.Iddle, mBoard.CurrentAction);
            Assert.True(mBoard.IsStarted);
            Assert.True(mBoard.Fader.IsFadedOut);
            var level = Object.FindObjectsOfType<SessionLevelSource>().Single();
            Assert.Equal(LoadableComponent.LoadingStates.Ready, level.LoadingState);
            Assert.Same(level, mSession.LevelSource);
            Assert.Equal(Session.States.Loaded, mSession.CurrentState);
            // The loaded session's own object is left inactive.
            Assert.False(mSession.gameObject.activeSelf);
            Assert.Same(mBoard, mSession.Scene);

            EngineHost.Step(0.02f);
            Assert.Equal(Actions.Iddle, mBoard.Seen.Last());
            Assert.True(mBoard.OnGameMenuWillBeTransitioningToOtherMenu());
            // While idle, asking for Start again does not move the scene out of Iddle.
            mBoard.ProcessActions(Actions.Start);
            Assert.Equal(Actions.Iddle, mBoard.CurrentAction);
        }

        [Fact]
        public void SessionKeepsItsItemsByNameAndFilter()
        {
            Build(session =>
            {
                var items = World.Node("items", session.transform).transform;
                session.ItemsAndSlices = items.gameObject;
                Item<Token>(items, "apple", "Red, Round");
                Item<Token>(items, "brick", " red,square");
                Item<Token>(items, "ball", "round");
            });
            SessionItem apple = mSession.GetItem("apple");
            Assert.IsType<Token>(apple);
            Assert.Equal(3, mSession.GetItems().Count);

            // "RED " finds the filter registered from "Red" and " red", because names are compared
            // without case and without surrounding spaces.
            SessionFilter red = mSession.GetFilter("RED ");
            Assert.Equal(new[] { "apple", "brick" }, mSession.GetFilterItems(red).Select(i => i.Name).OrderBy(n => n));
            // Several filters give the union of their items: round adds ball to apple and brick.
            Assert.Equal(new[] { "apple", "ball", "brick" },
                mSession.GetFilterItems(mSession.GetFilters("round,red")).Select(i => i.Name).OrderBy(n => n));
            Assert.True(apple.HasFilter("round"));
            Assert.Null(mSession.GetFilter("green"));
            // With the third argument true, "roundish" satisfies "round", but "unred" still does
            // not satisfy "red", so the loose match is not a plain substring test.
            Assert.True(mSession.IsFilterDefinedInFilters("red,roundish", "round", true));
            Assert.False(mSession.IsFilterDefinedInFilters("red,roundish", "round"));
            Assert.False(mSession.IsFilterDefinedInFilters("unred", "red", true));

            apple.RemoveFilter("red");
            Assert.Equal(new[] { "brick" }, mSession.GetFilterItems(red).Select(i => i.Name));
            // RemoveItem drops the item from both the name lookup and every filter list it was in.
            mSession.RemoveItem(mSession.GetItem("brick"));
            Assert.Empty(mSession.GetFilterItems(red));
            Assert.Null(mSession.GetItem("brick"));
            Assert.Equal(2, mSession.GetItems().Count);

            // GetFilters skips a name never registered; removing a filter keeps the moved one's index right
            Assert.Equal(new[] { red }, mSession.GetFilters("red,green"));
            var ball = mSession.GetItem("ball");
            apple.AddFilter(red);
            ball.AddFilter(red);
            ball.RemoveFilter("round");
            apple.RemoveFilter(red);
            Assert.Equal(new[] { ball }, mSession.GetFilterItems(red));
        }

        /// <summary>
        /// The coin source is made into an item at a slice, and the slices are found through a 10
        /// by 10 map of 1-unit cells.
        /// </summary>
        [Fact]
        public void SessionMakesItemsFromSourcesAndFindsSlicesOnItsMap()
        {
            Spot spot = null, far = null;
            Build(session =>
            {
                var sources = World.Node("sources", session.transform).transform;
                session.ItemsSources = sources.gameObject;
                var coin = Item<Token>(sources, "coin", "money");
                coin.IsPrefabOrSource = true;
                coin.Size = new Vector2(1f, 1f);
                var slices = World.Node("slices", session.transform).transform;
                session.ItemsAndSlices = slices.gameObject;
                spot = World.Child<Spot>(slices, "spot");
                spot.Source = "coin";
                spot.transform.position = new Vector3(2f, 2f, 0f);
                far = World.Child<Spot>(slices, "far");
                far.Source = "coin";
                far.transform.position = new Vector3(-3f, -3f, 0f);
                // Rect (1,1,2,2) covers spot at (2,2) and misses far at (-3,-3).
                session.SlicesMapSize = new Vector2(10f, 10f);
                session.SlicesMapUnit = new Vector2(1f, 1f);
            });
            var source = mSession.GetItemSource<Token>("coin");
            Assert.NotNull(source);
            Assert.Same(source, mSession.GetItemSource());
            Assert.Equal(new[] { spot, far }, mSession.Slices);
            Assert.Equal(new[] { spot }, mSession.GetSlicesFromMap<Spot>(new Rect(1f, 1f, 2f, 2f)));

            // Loading at a slice names the new item source, "-s-", slice ("coin-s-spot"). It puts
            // the item at the slice, registers it by name and by the source's filters, and sets
            // the slice's OneItem. The filled slice then drops out of map queries, and a second
            // load there returns null.
            var made = mSession.LoadItem<Token>(spot);
            Assert.Equal("coin-s-spot", made.Name);
            Assert.Same(made, spot.OneItem);
            Assert.Equal(new Vector3(2f, 2f, 0f), made.transform.position);
            Assert.Same(made, mSession.GetItem("coin-s-spot"));
            Assert.Contains(made, mSession.GetFilterItems(mSession.GetFilter("money")));
            Assert.Empty(mSession.GetSlicesFromMap<Spot>(new Rect(1f, 1f, 2f, 2f)));
            Assert.Null(mSession.LoadItem<Token>(spot));

            // Loading the source itself gives a separate copy that is not a source and whose name
            // begins with the source's name.
            var copy = mSession.LoadItem(source);
            Assert.NotSame(source, copy);
            Assert.False(copy.IsPrefabOrSource);
            Assert.StartsWith("coin", copy.Name);
        }

        /// <summary>
        /// Places are chained A→B→C→A, and D has no next place. GetPathToPlace reports the first
        /// place to move to and the number of steps: A to C goes through B in 2 steps, C to B goes
        /// through A in 2, and a place to itself gives itself and 0.
        /// </summary>
        [Fact]
        public void SessionFindsThePathBetweenItsPlaces()
        {
            SessionPlace a = null, b = null, c = null, alone = null;
            Build(session =>
            {
                var items = World.Node("items", session.transform).transform;
                session.ItemsAndSlices = items.gameObject;
                a = Place(items, "A", "B", 0f);
                b = Place(items, "B", "C", 1f);
                c = Place(items, "C", "A", 2f);
                alone = Place(items, "D", null, 3f);
            });
            Assert.Equal(4, mSession.Places.Count);
            // The lookup ignores case: "b" finds B.
            Assert.Same(b, mSession.GetPlace("b"));
            Assert.Same(b, a.Next);

            SessionPlace next;
            int steps;
            Assert.True(mSession.GetPathToPlace(a, c, out next, out steps));
            Assert.Equal((b, 2), (next, steps));
            Assert.True(mSession.GetPathToPlace(c, b, out next, out steps));
            Assert.Equal((a, 2), (next, steps));
            Assert.True(mSession.GetPathToPlace(b, b, out next, out steps));
            Assert.Equal((b, 0), (next, steps));
            // D cannot be reached from the ring, and no path leaves D, so both directions return
            // false.
            Assert.False(mSession.GetPathToPlace(a, alone, out next, out steps));
            Assert.False(mSession.GetPathToPlace(alone, a, out next, out steps));
        }

        /// <summary>
        /// Chunks run by Order, not by their place in the array. Order 1 gives one and two in
        /// either order, then just one of the two exclusive Order 2 chunks, then Order 3 gives
        /// last, 4 levels in all. The order named "main" is used even though "other" comes first in
        /// LevelOrders, and LevelName "last" picks index 3 as current.
        /// </summary>
        [Fact]
        public void SessionOrdersItsLevelsByChunks()
        {
            Build(session =>
            {
                session.HasLevels = true;
                session.LevelOrderName = "main";
                session.LevelName = "last";
            }, source =>
            {
                SessionLevel Level(string name)
                {
                    var level = World.Child<SessionLevel>(source.transform, name);
                    level.Name = name;
                    return level;
                }
                var order = World.Child<SessionLevelOrder>(source.transform, "order");
                order.Name = "main";
                order.Chunks = new[]
                {
                    new SessionLevelChunk { Order = 3, OrderRange = 1, Levels = new[] { Level("last") } },
                    new SessionLevelChunk { Order = 1, OrderRange = 1, Levels = new[] { Level("one"), Level("two") } },
                    new SessionLevelChunk { Order = 2, OrderRange = 1, IsExclusiveInOrder = true, Levels = new[] { Level("either") } },
                    new SessionLevelChunk { Order = 2, OrderRange = 1, IsExclusiveInOrder = true, Levels = new[] { Level("or") } },
                };
                var other = World.Child<SessionLevelOrder>(source.transform, "other");
                other.Name = "other";
                source.LevelOrders = new[] { other, order };
            });
            Assert.Equal(4, mSession.LevelNumber);
            var names = Enumerable.Range(0, 4).Select(i => mSession.GetLevel(i).Name).ToArray();
            Assert.Equal(new[] { "one", "two" }, names.Take(2).OrderBy(n => n));
            Assert.Contains(names[2], new[] { "either", "or" });
            Assert.Equal("last", names[3]);
            Assert.Equal("last", mSession.Level.Name);
            Assert.Equal(3, mSession.GetLevelIndex());

            // Setting Level moves GetLevelIndex to 0, while GetLastLevel still returns the last
            // level of the order.
            mSession.Level = mSession.GetLevel(names[0]);
            Assert.Equal(0, mSession.GetLevelIndex());
            Assert.Equal("last", mSession.GetLastLevel().Name);
        }

        /// <summary>
        /// With AreLevelsInOrder, the chunk's three levels keep their array order a, b, c.
        /// </summary>
        [Fact]
        public void SessionPutsTheLevelsOfAnOrderedChunkOneOrderApart()
        {
            Build(session => { session.HasLevels = true; session.LevelOrderName = "main"; }, source =>
            {
                var order = World.Child<SessionLevelOrder>(source.transform, "order");
                order.Name = "main";
                order.OrderMax = 2;
                var levels = new[] { "a", "b", "c" }.Select(n => { var l = World.Child<SessionLevel>(source.transform, n); l.Name = n; return l; }).ToArray();
                order.Chunks = new[] { new SessionLevelChunk { Order = 0, OrderRange = 1, AreLevelsInOrder = true, Levels = levels } };
                source.LevelOrders = new[] { order };
            });
            Assert.Equal(new[] { "a", "b", "c" }, Enumerable.Range(0, mSession.LevelNumber).Select(i => mSession.GetLevel(i).Name));
        }

        /// <summary>
        /// A session marked as a source is not loaded itself: the scene loads a non-source copy to
        /// Loaded, and the source stays Initializing.
        /// </summary>
        [Fact]
        public void SessionSceneLoadsAnInstanceOfASourceSession()
        {
            Build(session => session.IsPrefabOrSource = true);
            var made = mBoard.GetComponentsInChildren<Session>(true).Single(s => !s.IsPrefabOrSource);
            Assert.Equal(Session.States.Loaded, made.CurrentState);
            Assert.Equal(Session.States.Initializing, mSession.CurrentState);
        }

        /// <summary>
        /// Home carries FilterPlaceBegin. Reaching Active makes it the camera's place and the
        /// session's InPlayPlace, with a view height of 9 from its scale.
        /// </summary>
        [Fact]
        public void TweenCameraGlidesToTheNextPlace()
        {
            TweenCamera camera = null;
            SessionPlace home = null, away = null;
            Build(session =>
            {
                var items = World.Node("items", session.transform).transform;
                session.ItemsAndSlices = items.gameObject;
                home = Place(items, "Home", "Away", 0f);
                home.Filters = session.FilterPlaceBegin;
                away = Place(items, "Away", "Home", 4f);
                away.transform.localScale = new Vector3(4.5f, 4.5f, 1f);
                camera = Item<TweenCamera>(items, "camera");
            });
            mSession.SetState(Session.States.Starting);
            mSession.SetState(Session.States.Active);
            Assert.Same(home, camera.CurrentPlace);
            Assert.Same(home, mSession.InPlayPlace);
            Assert.Same(mCamera, camera.MainCamera);
            Assert.Equal(9f, mCamera.GetViewHeight(), 3);

            // Linear tweens of 1 s from x 0 and height 9 to x 4 and height 4.5. At 0.5 s, x = 0 +
            // 4 × 0.5 = 2 and height = 9 − 4.5 × 0.5 = 6.75.
            camera.MoveToNextPlace(away, new Tween { Type = Tween.Types.Linear, Duration = 1f }, new Tween { Type = Tween.Types.Linear, Duration = 1f });
            // InPlayPlace switches as soon as the move begins, before the camera arrives.
            Assert.Same(away, mSession.InPlayPlace);
            Assert.True(camera.IsMovingToNextPlace);
            EngineHost.Step(0.5f);
            Assert.Equal(2f, mCamera.GetViewPosition().x, 3);
            Assert.Equal(6.75f, mCamera.GetViewHeight(), 3);
            // Two quarter steps bring the elapsed time to 1 s. The move then ends exactly at the
            // target, and a further step leaves x at 4.
            EngineHost.Step(0.25f);
            EngineHost.Step(0.25f);
            Assert.Same(away, camera.CurrentPlace);
            Assert.False(camera.IsMovingToNextPlace);
            Assert.Equal(4f, mCamera.GetViewPosition().x, 3);
            Assert.Equal(4.5f, mCamera.GetViewHeight(), 3);
            EngineHost.Step(0.25f);
            Assert.Equal(4f, mCamera.GetViewPosition().x, 3);
        }

        /// <summary>
        /// Records every interaction it receives and reports each one as handled.
        /// </summary>
        class Knob : SessionItem
        {
            public List<SessionItemInteractor.Interactions> Heard = new List<SessionItemInteractor.Interactions>();
            public override bool OnSessionItemIsInteracted(SessionItemInteractor interactor, SessionItemInteractor.Interactions interaction)
            {
                Heard.Add(interaction);
                return true;
            }
        }

        /// <summary>
        /// A click is heard only after SetupInteractor. It moves the interactor onto layer 8, the
        /// layer the holder's mask selects, and the knob then hears Pressed, Released and
        /// Cancelled.
        /// </summary>
        [Fact]
        public void SessionItemsHearTheTouchThroughTheSessionHolder()
        {
            Knob knob = null;
            SessionItemInteractor interactor = null;
            Build(session =>
            {
                var holderObject = World.Node("holder", session.transform);
                holderObject.AddComponent<PureCameraInteractor>();
                var holder = holderObject.AddComponent<ColliderInteractorHolder>();
                // Bit 8 of the mask selects layer 8.
                holder.InteractiveLayerMask.value = 1 << 8;
                holder.IsTouch1Released = true;
                holder.KeyCodes = new KeyCode[0];
                session.ItemsAndSlices = holderObject;
                knob = Item<Knob>(holderObject.transform, "knob");
                knob.transform.position = new Vector3(2f, 0f, 0f);
                interactor = World.Child<SessionItemInteractor>(knob.transform, "touch");
                interactor.Collider = ColliderInteractor.Colliders.Circle;
                interactor.KeyCodes = new KeyCode[0];
            });
            mSession.SetState(Session.States.Starting);
            mSession.SetState(Session.States.Active);
            EngineHost.Step(0.02f);
            Assert.NotNull(mSession.InteractorsHolder);
            Assert.Same(knob, interactor.Item);

            // Presses and releases at the knob's world point (2,0) in separate frames, so the
            // holder sees the down and the up one after the other.
            void Click()
            {
                EngineHost.SetMouse(World.Screen(2f, 0f), true);
                EngineHost.Step(0.02f);
                EngineHost.SetMouse(World.Screen(2f, 0f), false);
                EngineHost.Step(0.02f);
            }
            Click();
            Assert.Empty(knob.Heard);

            mSession.SetupInteractor(interactor);
            Assert.Equal(8, interactor.gameObject.layer);
            Click();
            Assert.Equal(new[] { SessionItemInteractor.Interactions.Pressed, SessionItemInteractor.Interactions.Released, SessionItemInteractor.Interactions.Cancelled }, knob.Heard);
        }

        #endregion
    }
}
