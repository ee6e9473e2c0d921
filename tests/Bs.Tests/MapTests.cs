/*
 * Tests of BsMap, driven the way the running game drives it. The game is run until a condition
 * holds. Then the first catalogue level whose map prefab matches a predicate is instantiated
 * beside it, optionally changed, loaded and stepped frame by frame until its build finishes. The
 * tests then move layers through Sliding and check how FitLayers snaps, draws in or leaves them.
 * They also check mixing and solving, and the splitting of big layer meshes into sprites under the
 * vertex limit.
 */
using System;
using System.Linq;
using Bs;
using UnityEngine;
using Union.Common;
using Xunit;

namespace Bs.Tests
{
    /// <summary>The puzzle map in the game the host builds, with its level prefabs drawn in code.</summary>
    public class MapTests : HostEngine
    {
        /// <summary>
        /// Set by each Map call; tests read the game's GameInfo through it.
        /// </summary>
        BsGame mGame;

        // A map of a catalogue level, made as BsGame.LoadCurrentMap makes it, beside the loaded game; change comes before
        // its load. It is built as BsGame builds it: BuildBegin, then the map's control each frame. Gives the frames taken.
        BsMap Map(Func<BsMap, bool> which, Action<BsMap> change, out int frames)
        {
            // The predicate waits only for GameInfo, which the map's settings and the fit
            // distances are read from.
            mGame = RunGame(game => game.GameInfo != null);
            // Takes the first level in lobby order that has a map prefab passing which. First
            // throws if none matches.
            var prefab = BsGlobals.LobbyInfo.Levels.Select(level => level.MapPrefab).First(map => map != null && which(map));
            var map = prefab.InstantiateAndLoad(mGame.transform, false, false, null);
            map.gameObject.SetActive(true);
            map.Game = mGame;
            map.Random = mGame.Random;
            map.MeshSource = mGame.Game.DefaultMapMeshSource;
            // The change comes before LoadControl so that settings such as BlobsWidthDivider or
            // ClearColor take part in the load and the build.
            change?.Invoke(map);
            map.LoadControl();

            Assert.True(map.SetControl(BsMap.Controls.BuildBegin));
            // The loop ends at BuildFinished or after 600 frames, and frames is the count taken,
            // so a result of 600 means the build never finished.
            for (frames = 0; map.Control != BsMap.Controls.BuildFinished && frames < 600; frames++)
                Frame(map);
            Assert.True(map.SetControl(BsMap.Controls.StandBy));
            return map;
        }

        BsMap Map(Func<BsMap, bool> which)
        {
            return Map(which, null, out _);
        }

        // A frame of the game, then the map's, as BsGame.UpdateCurrentMap runs it.
        void Frame(BsMap map)
        {
            Host.Execute("frames 1");
            map.UpdateControl();
            map.UpdateMap();
        }

        static void Slide(BsMap map, Vector2 sliding)
        {
            // Every layer gets the same offset, so the whole map is moved as one.
            foreach (var layer in map.Layers)
                layer.Sliding = sliding;
        }

        static int Vertices(BsMapLayer layer)
        {
            // Total vertices of a layer over all the sprites its mesh is split into.
            return layer.Mesh.Sprites.Sum(sprite => sprite.GetVertices.Count);
        }

        [Fact]
        public void FirstLevelIsBuiltMixedAndCompletedOnceItsLayersFit()
        {
            var game = RunGame(g => g.Action == BsGame.Actions.GamePlay);
            var map = game.CurrentMap;
            var level = game.CurrentLevel;
            Assert.True(map.IsBuilt);
            Assert.NotEmpty(map.Layers);
            Assert.All(map.Layers, layer => Assert.True(Vertices(layer) > 0));
            Assert.True(map.IsMixed);
            // A freshly built map is mixed, so it does not fit. After SetSolved the game itself
            // completes the level, and the map is no longer mixed.
            Assert.False(map.IsFitting());

            map.SetSolved();
            RunGame(g => level.State == BsLevelInfo.States.Completed);
            Assert.False(map.IsMixed);
        }

        [Fact]
        public void BigMapIsBuiltOverFramesIntoMeshesUnderTheVertexLimit()
        {
            int frames;
            // A divider of 200 makes the map big enough that its build takes at least 2 frames and
            // its largest layer needs more than one sprite.
            var map = Map(m => m.IsZSliding, m => m.BlobsWidthDivider = 200, out frames);
            Assert.True(map.IsBuilt);
            Assert.InRange(frames, 2, 599);
            var biggest = map.Layers.OrderBy(Vertices).Last();
            Assert.True(biggest.Mesh.Sprites.Count > 1);
            Assert.All(biggest.Mesh.Sprites, sprite => Assert.True(sprite.GetVertices.Count < biggest.Mesh.VertexLimit));

            // a smaller map built after it leaves it room to be built again
            Map(m => m.IsZSliding);
            // The first map is built again after a second map was built.
            Assert.True(map.SetControl(BsMap.Controls.BuildBegin));
            for (frames = 0; map.Control != BsMap.Controls.BuildFinished && frames < 600; frames++)
                Frame(map);
        }

        [Fact]
        public void SlidingLayersSnapNearTheFitAreDrawnInFromCloseByAndTearOffWhenDragged()
        {
            var map = Map(m => m.IsZSliding);
            // fit is the snapping distance scaled by the map's ZSlidingMin, and reach is the
            // largest distance a layer is still drawn in from.
            float fit = mGame.GameInfo.MapFitSlidingDistanceFit * map.ZSlidingMin, reach = map.GetFitDistanceMax();

            // An offset of 1 - fit/2 counts as within fit: FitLayers returns true and the sliding
            // becomes zero.
            Slide(map, new Vector2(1f - fit / 2f, 0f));
            Assert.True(map.FitLayers(-1, false, Vector2.zero, true));
            Assert.Equal(Vector2.zero, map.GetSliding());

            // At twice the reach nothing happens: no fit, no drawing in, and the offset is left as
            // it was.
            Slide(map, new Vector2(reach * 2f, 0f));
            Assert.False(map.FitLayers(-1, false, Vector2.zero, true));
            Assert.False(map.IsLerpingToFit(0));
            Assert.Equal(reach * 2f, map.GetSliding().x);

            // Halfway between fit and reach, FitLayers starts drawing the layers in. It returns
            // true only once they arrive, within 120 frames here.
            Slide(map, new Vector2((fit + reach) / 2f, 0f));
            Assert.False(map.FitLayers(-1, false, Vector2.zero, true));
            Assert.True(map.IsLerpingToFit());
            for (int frame = 0; frame < 120 && !map.FitLayers(-1, false, Vector2.zero, true); frame++)
                Frame(map);
            Assert.True(map.IsFitting());

            Slide(map, new Vector2(fit / 2f, 0f));
            // Dragging layer 0 by 0.01 while it is within fit keeps it from fitting, while layer 1
            // still fits.
            Assert.False(map.FitLayers(0, false, new Vector2(0.01f, 0f), true));
            Assert.False(map.IsFitting(0));
            Assert.True(map.IsFitting(1));
        }

        [Fact]
        public void YLockedLayersAreMixedByTurnsAndFitFacingOrHalfTurnedAllAlike()
        {
            var map = Map(m => m.IsYLocked);
            // Mixing a Y-locked map leaves every layer's vertical sliding at zero.
            map.SetMixed();
            Assert.True(map.IsMixed);
            Assert.All(map.Layers, layer => Assert.Equal(0f, layer.Sliding.y));

            // All layers at 0.5 fit, and so do all layers at 0. A mix of the two does not: layer 0
            // still counts as fitting, layer 1 does not.
            Slide(map, new Vector2(0.5f, 0f));
            Assert.True(map.FitLayers(-1, false, Vector2.zero, true));
            map.Layers[1].Sliding = Vector2.zero;
            Assert.False(map.FitLayers(-1, false, Vector2.zero, true));
            Assert.True(map.IsFitting(0));
            Assert.False(map.IsFitting(1));

            map.SetSolved();
            Assert.False(map.IsMixed);
            Assert.True(map.FitLayers(-1, false, Vector2.zero, true));
        }

        [Fact]
        public void MapWithAClearColourButNoClearLayerIsBuilt()
        {
            // A map with a clear colour but no clear layer still finishes its build.
            Assert.True(Map(m => m.IsZSliding, m => m.ClearColor = Color.black, out _).IsBuilt);
        }
    }
}
