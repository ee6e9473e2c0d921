/*
 * Tests of the camera, input and sprite components, run frame by frame on the engine host. World
 * builds the shared scene parts: Globals with an orthographic 16x9 camera on a 1280x720 screen,
 * the persistence and live nodes. It also turns world points into screen pixels. Each test sets up
 * components, steps time with EngineHost.Step and checks positions, transparencies, meshes or call
 * order. Camera tests fake the mouse with EngineHost.SetMouse and record how interactors are
 * asked; most sprite tests define only the "Globals" tag. Near compares vectors within a tolerance
 * because positions come from float math.
 */
using System.Collections.Generic;
using System.Linq;
using Union.Common;
using Union.Visuals;
using UnityEngine;
using Xunit;
using Result = Union.Visuals.PureCameraInteractor.ProcessingResult;

namespace Bs.Tests
{
    /// <summary>The scene part the cameras and sprites look up: Globals (tag "Globals") with the desktop platform,
    /// whose main camera is an orthographic 16x9 OrthoCamera, and an event system. Active once built.</summary>
    static class World
    {
        /// <summary>
        /// Builds the globals with the given drop-shadow light, activates the camera's parent
        /// object, and returns the camera.
        /// </summary>
        public static OrthoCamera Globals(DropShadowLight shadowerLight = null)
        {
            var camera = Engine.CameraGlobals<Globals, PlatformGlobals>(shadowerLight);
            camera.transform.parent.gameObject.SetActive(true);
            return camera;
        }

        // PersistenceGlobals (tag "PersistenceGlobals") of the game, with its prefs; Globals loads it when first asked
        public static Bs.BsPersistenceGlobals Persistence()
        {
            var persistence = Engine.NewPersistence();
            persistence.gameObject.SetActive(true);
            return persistence;
        }

        // A live object under the parent, or at the root when there is none.
        public static GameObject Node(string name, Transform parent)
        {
            var node = Engine.Node(name, parent);
            node.SetActive(true);
            return node;
        }

        public static T Child<T>(Transform parent, string name = null) where T : Component
        {
            // Without a name, the node takes the component's type name.
            return Node(name ?? typeof(T).Name, parent).AddComponent<T>();
        }

        // the screen position of a world point for the 1280x720 screen and the 16x9 view around (0, 0)
        public static Vector2 Screen(float x, float y)
        {
            // 80 pixels per world unit: 16 units span 1280 px and 9 units span 720 px, with (0, 0)
            // at the screen centre (640, 360). Screen(2, 1) is (800, 440).
            return new Vector2(640f + x * 80f, 360f + y * 80f);
        }
    }

    public class VisualsTests : Engine
    {
        #region cameras and hit-testing

        /// <summary>
        /// Records each ask and each skip in the shared Calls list under its GameObject name, and
        /// answers with Answer, which is NotHandled unless set.
        /// </summary>
        class Holder : MonoBehaviour, IPureCameraInteractorHolder
        {
            public Result Answer = Result.NotHandled;
            public List<string> Calls;

            public Result OnInteractorIsProcessing(PureCameraInteractor interactor)
            {
                Calls.Add(name);
                return Answer;
            }

            public void OnInteractorIsSkipping(PureCameraInteractor interactor)
            {
                Calls.Add("skip " + name);
            }
        }

        /// <summary>
        /// Counts camera late updates, so the test can tell which components the camera refreshed.
        /// </summary>
        class LateCounter : PureCameraComponent
        {
            public int Count;
            public override void OnCameraIsLateUpdating() { Count++; }
        }

        [Fact]
        public void CameraHandsTheTouchToItsInteractorsInOrderUntilOneTakesIt()
        {
            var camera = World.Globals();
            var calls = new List<string>();
            // Each interactor sits on its own root object with its holder. They are made out of
            // order so the calls show the sorting by Order.
            Holder Interactor(string name, int order, bool isExclusive = false)
            {
                var holder = new GameObject(name).AddComponent<Holder>();
                holder.Calls = calls;
                var interactor = holder.gameObject.AddComponent<PureCameraInteractor>();
                interactor.Order = order;
                interactor.IsExclusive = isExclusive;
                return holder;
            }
            var c = Interactor("c", 2);
            var a = Interactor("a", 0);
            var b = Interactor("b", 1);
            // With no touch, every interactor answers NotHandled and all are asked in ascending
            // Order.
            EngineHost.Step(0.02f);
            Assert.Equal(new[] { "a", "b", "c" }, calls);

            // b takes the press: c is skipped, and so is a, which was asked before
            calls.Clear();
            b.Answer = Result.Touched;
            // Mouse down at world (2, 1): the camera reports a touch-down whose position converts
            // back to that point.
            EngineHost.SetMouse(World.Screen(2f, 1f), true);
            EngineHost.Step(0.02f);
            Assert.Equal(new[] { "a", "b", "skip c", "skip a" }, calls);
            Assert.True(camera.Touch1DownIsHappened);
            Near(new Vector2(2f, 1f), (Vector2)camera.TouchToWorldPoint(camera.Touch1Pos));

            // an exclusive interactor is asked first whatever its order; gone, it is asked no more
            calls.Clear();
            var d = Interactor("d", 5, true);
            EngineHost.Step(0.02f);
            // d has Order 5 but is exclusive, so it is asked before a. After b takes the touch, d
            // is skipped along with the others, between c and a.
            Assert.Equal(new[] { "d", "a", "b", "skip c", "skip d", "skip a" }, calls);
            Toolkit.Destroy(d);
            calls.Clear();
            EngineHost.Step(0.02f);
            Assert.Equal(new[] { "a", "b", "skip c", "skip a" }, calls);
        }

        [Fact]
        public void CameraLateUpdatesAComponentOnceAskedAndAllOfThemWhenItMoves()
        {
            var camera = World.Globals();
            var first = Make<LateCounter>();
            var second = Make<LateCounter>();
            // The first frame late-updates every component once.
            EngineHost.Step(0.02f);
            Assert.Equal(1, first.Count);
            Assert.Equal(1, second.Count);

            EngineHost.Step(0.02f);
            // Asking twice in one frame still gives a single extra late update, and only for
            // first.
            first.RefreshOnLateUpdate();
            first.RefreshOnLateUpdate();
            EngineHost.Step(0.02f);
            Assert.Equal(2, first.Count);
            Assert.Equal(1, second.Count);

            // Moving the view late-updates all components; a destroyed component is left out.
            camera.SetViewPosition(new Vector2(1f, 0f));
            EngineHost.Step(0.02f);
            Assert.Equal(3, first.Count);
            Assert.Equal(2, second.Count);
            second.DestroyComponent();
            camera.SetViewPosition(new Vector2(2f, 0f));
            EngineHost.Step(0.02f);
            Assert.Equal(4, first.Count);
            Assert.Equal(2, second.Count);
        }

        [Fact]
        public void OrthoCameraKeepsTheCoreViewOnScreenAndConvertsBetweenSpaces()
        {
            var camera = World.Globals();
            EngineHost.Step(0.02f);
            // At 1280x720 the view is 16 by 9 units, and the orthographic size is half the height,
            // 4.5.
            Assert.Equal(4.5f, camera.Camera.orthographicSize, 4);
            Assert.Equal(16f, camera.GetViewWidth(), 4);
            Assert.Equal(OrthoCamera.Orientations.Landscape, camera.CurrentOrientation);
            // On this 16:9 screen the safe area is the whole view, starting at (-8, -4.5).
            Rect safe = camera.GetViewRectOfSafeArea();
            Near(new Vector2(-8f, -4.5f), safe.min);
            Near(new Vector2(16f, 9f), safe.size);
            // TouchToWorldPoint takes screen pixels divided by the screen height, 720 here: world
            // (3, -2) is pixel (880, 200).
            Near(new Vector2(3f, -2f), (Vector2)camera.TouchToWorldPoint(World.Screen(3f, -2f) / 720f));
            Vector2 view = new Vector2(2.5f, -1f);
            Near(view, camera.ScreenToViewPoint(camera.ViewToScreenPoint(view)));
            Near(view, camera.ScreenToViewPoint(World.Screen(2.5f, -1f)));
            // One world unit is 80 pixels on screen.
            Near(new Vector2(80f, 160f), camera.ViewToScreenSize(new Vector2(1f, 2f)));

            // a 4:3 screen: the camera backs off so that the whole 16 units of the core width stay visible
            EngineHost.SetScreen(960, 720);
            EngineHost.Step(0.02f);
            Assert.Equal(6f, camera.Camera.orthographicSize, 4);
            Assert.Equal(16f, camera.GetViewWidth(), 4);

            // portrait
            EngineHost.SetScreen(720, 1280);
            EngineHost.Step(0.02f);
            Assert.Equal(OrthoCamera.Orientations.Portrait, camera.CurrentOrientation);
        }

        /// <summary>
        /// Logs each collider event. x is written with at most two decimals in the invariant
        /// culture, so the expected strings hold whatever the machine's locale.
        /// </summary>
        class Button : ColliderInteractor
        {
            public List<string> Events = new List<string>();
            public override bool OnColliderInteractorIsPressedOn(Vector3 pos) { Events.Add("press " + X(pos)); return true; }
            public override bool OnColliderInteractorIsDraggingOn(Vector3 pos, bool isInside) { Events.Add("drag " + X(pos) + " " + isInside); return true; }
            static string X(Vector3 pos) { return pos.x.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }
            public override bool OnColliderInteractorIsReleasedOn(Vector3 pos, bool isInside) { Events.Add("release " + isInside); return true; }
            public override void OnColliderInteractorIsCancelledOn() { Events.Add("cancel"); }
        }

        [Fact]
        public void ColliderHolderPressesDragsAndReleasesTheButtonUnderTheTouch()
        {
            World.Globals();
            var root = new GameObject("Buttons");
            // The root stays inactive while the holder and buttons are configured, and is switched
            // on afterwards.
            root.SetActive(false);
            root.AddComponent<PureCameraInteractor>();
            var holder = root.AddComponent<ColliderInteractorHolder>();
            // The mask value 1 selects layer 0 alone.
            holder.InteractiveLayerMask.value = 1;
            // Touch 1 releases and drags are handled as well as presses.
            holder.IsTouch1Released = holder.IsTouch1Dragged = true;
            holder.KeyCodes = new KeyCode[0];
            Button Button(float x)
            {
                var button = World.Child<Button>(root.transform, "button" + x);
                button.transform.position = new Vector3(x, 0f, 0f);
                // Each button asks for a circle collider, which exists after the first frame.
                button.Collider = ColliderInteractor.Colliders.Circle;
                button.KeyCodes = new KeyCode[0];
                return button;
            }
            var left = Button(-3f);
            var right = Button(3f);
            root.SetActive(true);
            EngineHost.Step(0.02f);
            Assert.IsType<CircleCollider2D>(left.ShapeCollider);

            // A press and release at the centre, three units from either button, reaches neither.
            EngineHost.SetMouse(World.Screen(0f, 0f), true);
            EngineHost.Step(0.02f);
            EngineHost.SetMouse(World.Screen(0f, 0f), false);
            EngineHost.Step(0.02f);
            Assert.Empty(left.Events.Concat(right.Events));

            // The touch is pressed on the right button at x 3.25, dragged over that button, then
            // dragged to the left one. Drags keep going to the pressed button and are marked
            // outside once off it. Releasing outside gives a release with False, followed by a
            // cancel, and the left button hears nothing.
            EngineHost.SetMouse(World.Screen(3.25f, 0f), true);
            EngineHost.Step(0.02f);
            EngineHost.SetMouse(World.Screen(3f, 0f), true);
            EngineHost.Step(0.02f);
            EngineHost.SetMouse(World.Screen(-3f, 0f), true);
            EngineHost.Step(0.02f);
            EngineHost.SetMouse(World.Screen(-3f, 0f), false);
            EngineHost.Step(0.02f);
            Assert.Equal(new[] { "press 3.25", "drag 3 True", "drag -3 False", "release False", "cancel" }, right.Events);
            Assert.Empty(left.Events);
        }

        #endregion

        #region sprites

        /// <summary>
        /// A live node with a SpriteRenderer and an AnySprite, under the parent or at the root.
        /// </summary>
        static AnySprite Sprite(string name, Transform parent)
        {
            var node = World.Node(name, parent);
            node.AddComponent<SpriteRenderer>();
            return node.AddComponent<AnySprite>();
        }

        [Fact]
        public void SpriteTransparencyFlowsDownTheHierarchyIntoTheRenderers()
        {
            // Only the "Globals" tag is defined here; no Globals object is built for these sprite
            // tests.
            EngineHost.DefineTags("Globals");
            var parent = Sprite("parent", null);
            var child = Sprite("child", parent.transform);
            // The child is switched on and off by its effective transparency.
            child.IsActiveByTransparency = true;
            EngineHost.Step(0.02f);

            // Transparency passes down: the parent's 0.5 becomes the child's and its renderer
            // alpha. The child's local 0.5 then multiplies in, giving 0.25.
            parent.Transparency = 0.5f;
            Assert.Equal(0.5f, child.Transparency);
            Assert.Equal(0.5f, child.SpriteRenderer.color.a);
            child.LocalTransparency = 0.5f;
            Assert.Equal(0.25f, child.Transparency);
            // A colour alpha of 0.5 on the parent scales the parent's renderer alpha to 0.5 × 0.5
            // = 0.25. It also carries into the child, whose renderer alpha becomes 0.125.
            parent.Color = new Color(1f, 0f, 0f, 0.5f);
            Assert.Equal(new Color(1f, 0f, 0f, 0.25f), parent.SpriteRenderer.color);
            Assert.Equal(0.125f, child.SpriteRenderer.color.a);

            // a sprite shown by transparency goes off with its parent and comes back with it
            parent.Transparency = 0f;
            Assert.False(child.gameObject.activeSelf);
            parent.Transparency = 1f;
            Assert.True(child.gameObject.activeSelf);
            Assert.Equal(0.25f, child.Transparency);
        }

        [Fact]
        public void MeshSpriteBuildsItsMeshFromTexels()
        {
            EngineHost.DefineTags("Globals");
            var sprite = Make<MeshSprite>();
            // A 100x100 texel square over a 100x100 texture gives one unit across, centred, with
            // texel y pointing down. So texel (0, 0) becomes vertex (-0.5, 0.5) and uv (0, 1).
            sprite.Texels = new[] { new Vector2(0f, 0f), new Vector2(100f, 0f), new Vector2(100f, 100f), new Vector2(0f, 100f) };
            sprite.TextureSizeForTexels = new Vector2(100f, 100f);
            // With both faces, the triangles 0-1-3 and 1-2-3 come again with reversed winding, 12
            // indices in all.
            sprite.FaceVisibility = MeshSprite.FaceVisibilities.Both;
            EngineHost.Step(0.02f);

            Mesh mesh = sprite.GetComponent<MeshFilter>().mesh;
            Assert.Equal(new[] { new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, -0.5f, 0f) }, mesh.vertices);
            Assert.Equal(new[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) }, mesh.uv);
            Assert.Equal(new[] { 0, 1, 3, 1, 2, 3, 0, 3, 1, 1, 3, 2 }, mesh.triangles);
            Assert.NotNull(sprite.GetComponent<MeshRenderer>());

            // a circle of 8 steps: its vertices go round at the texture's half size
            sprite.CreateCircle(8, 0f, 0f, new Vector3(1f, 1f, 0f), Vector2.zero);
            // 9 vertices, all 0.5 from the centre, and 7 triangles on each of the two faces: 2 × 3
            // × 7 = 42 indices.
            Assert.Equal(9, sprite.Mesh.vertices.Length);
            Assert.All(sprite.Mesh.vertices, v => Assert.Equal(0.5f, v.magnitude, 4));
            Assert.Equal(2 * 3 * 7, sprite.Mesh.triangles.Length);
        }

        [Fact]
        public void BezierSpriteRunsAStripThroughItsPoints()
        {
            EngineHost.DefineTags("Globals");
            var sprite = Make<BezierMeshSprite>();
            sprite.HasLineSeperatedMesh = true;
            // Three points make two lines, the first from x 0 to 1 and the second from 1 to 3.
            sprite.PointsDefined = new[] { Point(0f, 0f), Point(1f, 0f), Point(3f, 0f) };
            EngineHost.Step(0.02f);

            Assert.Equal(2, sprite.LinesNumber);
            // Time runs over the whole curve from 0 to 1; GetTimeAt(1) is where the second line
            // starts, at (1, 0, 0).
            Near(Vector3.zero, sprite.GetPointAt(0f));
            Near(new Vector3(3f, 0f, 0f), sprite.GetPointAt(1f));
            Near(new Vector3(1f, 0f, 0f), sprite.GetPointAt(sprite.GetTimeAt(1)));
            Near(new Vector3(1f, 0f, 0f), sprite.GetTangentAt(0.5f));
            // The point (2, 5) lies nearest the middle of the second line; the times are compared
            // to one decimal.
            Assert.Equal(sprite.GetTimeAt(1, 0.5f), sprite.GetNearestToPoint(new Vector3(2f, 5f, 0f)), 1);

            // each line gets its own mesh: a band one unit wide along the line
            var meshes = sprite.GetComponentsInChildren<MeshFilter>().Where(f => f.gameObject != sprite.gameObject).Select(f => f.mesh).ToArray();
            Assert.Equal(2, meshes.Length);
            // The first line's band spans x 0 to 1 and y ±0.5; the second reaches x 3.
            Assert.All(meshes[0].vertices, v => Assert.InRange(v.x, -0.001f, 1.001f));
            Assert.Equal(0.5f, meshes[0].vertices.Max(v => v.y), 3);
            Assert.Equal(-0.5f, meshes[0].vertices.Min(v => v.y), 3);
            Assert.Equal(3f, meshes[1].vertices.Max(v => v.x), 3);
            Assert.NotEmpty(meshes[1].triangles);
        }

        /// <summary>
        /// A Bezier point with only its position set.
        /// </summary>
        static BezierPoint Point(float x, float y)
        {
            return new BezierPoint { P = new Vector3(x, y, 0f) };
        }

        [Fact]
        public void PhaseSpriteCrossFadesBetweenNeighbourPhases()
        {
            EngineHost.DefineTags("Globals");
            var phasesObject = new GameObject("phases");
            var phases = phasesObject.AddComponent<PhaseSpritePhases>();
            phases.PhaseObjects = Enumerable.Range(0, 3).Select(i => Sprite("phase" + i, phasesObject.transform).gameObject).ToArray();
            var sprite = Make<PhaseSprite>();
            sprite.PhasesObject = phasesObject;
            // Speed 0 keeps the phase where the test puts it.
            sprite.PhaseSpeed = 0f;
            sprite.PhaseTerminalsAreNotBlended = false;
            sprite.PhaseAFade1 = sprite.PhaseBFade0 = 0f;
            EngineHost.Step(0.02f);
            // Looks among the sprite's active children, as GetComponentsInChildren does by
            // default, so a phase that is not shown gives null.
            AnySprite Shown(int phase)
            {
                return sprite.GetComponentsInChildren<AnySprite>().FirstOrDefault(s => s.name.StartsWith("phase" + phase));
            }
            Assert.Equal(3f, sprite.PhaseMax);
            Assert.Equal(1f, Shown(0).Transparency);
            Assert.Null(Shown(1));

            // Phase 1.25 blends phases 1 and 2 by its fraction, 1 − 0.25 = 0.75 and 0.25; phase 0
            // is no longer shown.
            sprite.Phase = 1.25f;
            Assert.Null(Shown(0));
            Assert.Equal(0.75f, Shown(1).LocalTransparency, 4);
            Assert.Equal(0.25f, Shown(2).LocalTransparency, 4);

            // A phase past the end is held at the last index, 2, and shown fully.
            sprite.Phase = 5f;
            Assert.Equal(2, sprite.PhaseIndex);
            Assert.Equal(1f, Shown(2).LocalTransparency);
            Assert.Null(Shown(1));
        }

        [Fact]
        public void FaderFadesInOverItsTimeAndSwitchesOffWhenFadedOut()
        {
            EngineHost.DefineTags("Globals");
            var faderObject = new GameObject("fader");
            faderObject.AddComponent<SpriteRenderer>();
            var fader = faderObject.AddComponent<FaderSprite>();
            fader.FadeInTime = 0.5f;
            fader.FadeOutTime = 0.25f;
            EngineHost.Step(0.02f);
            // A fader starts off until asked to fade in.
            Assert.False(fader.gameObject.activeSelf);

            fader.IsFadeIn = true;
            // Two 0.1 s frames into a 0.5 s fade-in give 0.2 / 0.5 = 0.4.
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.Equal(0.4f, fader.LocalTransparency, 4);
            Assert.False(fader.IsFadedIn);
            // Several more frames pass before IsFadedIn reports true.
            EngineHost.Step(0.5f);
            EngineHost.Step(0.5f);
            EngineHost.Step(0.5f);
            Assert.True(fader.IsFadedIn);
            Assert.Equal(1f, fader.SpriteRenderer.color.a);

            fader.IsFadeOut = true;
            // Fading out over 0.25 s gives 1 − 0.1 / 0.25 = 0.6 after 0.1 s. Two more frames end
            // the fade and switch the object off.
            EngineHost.Step(0.1f);
            Assert.Equal(0.6f, fader.LocalTransparency, 4);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.True(fader.IsFadedOut);
            Assert.False(fader.gameObject.activeSelf);

            // Setting IsFadedIn jumps straight to fully shown and switches the object back on.
            fader.IsFadedIn = true;
            Assert.True(fader.gameObject.activeSelf);
            Assert.Equal(1f, fader.LocalTransparency);
        }

        [Fact]
        public void DropShadowFollowsItsSourceAwayFromTheLight()
        {
            var lightObject = new GameObject("light");
            // With the light turned −90° about z, the shadow of a source at (2, 3) sits 0.5 units
            // lower in y, at z 1 from ShadowOffset.
            lightObject.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
            var light = lightObject.AddComponent<DropShadowLight>();
            light.ShadowTransparency = 0.4f;
            light.ShadowOffset = new Vector3(0f, 0f, 1f);
            World.Globals(light);
            var source = Sprite("source", null);
            source.transform.position = new Vector3(2f, 3f, 0f);
            var shadow = World.Child<DropShadowSprite>(source.transform, "shadow");
            shadow.ShadowDistance = 0.5f;
            // ShadowScale 2 scales x and y only; z stays 1.
            shadow.ShadowScale = 2f;
            EngineHost.Step(0.02f);

            light.RefreshAllShadows();
            Near(new Vector3(2f, 2.5f, 1f), shadow.transform.position);
            Assert.Equal(new Vector3(2f, 2f, 1f), shadow.transform.localScale);
            // The shadow's transparency is the light's ShadowTransparency.
            Assert.Equal(0.4f, shadow.LocalTransparency);
            Assert.False(shadow.GenerateShadow(false));
        }

        [Fact]
        public void FrenchCardSwingsFromStartToTarget()
        {
            EngineHost.DefineTags("Globals");
            var card = Make<FrenchCardSprite>();
            EngineHost.Step(0.02f);
            // 0.5 s in, the card is still at the start. At 1 s it is at (1, 1, 0), the midpoint of
            // (0, 0, 0) and (2, 0, 0) plus (0, 1, 0), turned 90 of 180°. At 1.75 s the motion is
            // over: the card is at the target and turned 180°.
            card.StartMotion(1f, 0.5f, Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(0f, 1f, 0f), 0f, 180f);
            EngineHost.Step(0.5f);
            card.UpdateMotion();
            Assert.True(card.IsMotioning());
            Assert.Equal(Vector3.zero, card.Position);
            EngineHost.Step(0.5f);
            card.UpdateMotion();
            Near(new Vector3(1f, 1f, 0f), card.Position);
            Assert.Equal(90f, card.RotationAngle, 3);
            EngineHost.Step(0.75f);
            card.UpdateMotion();
            Assert.False(card.IsMotioning());
            Near(new Vector3(2f, 0f, 0f), card.Position);
            Assert.Equal(180f, card.RotationAngle);
        }

        [Fact]
        public void FrenchCardSourceMakesACardOnItsOwnBaseWhenTheTemplateHasNone()
        {
            EngineHost.DefineTags("Globals");
            var source = Make<FrenchCardSource>();
            // The template card has no base sprite of its own, so the source clones its BaseSprite
            // as "Base(Clone)".
            source.CardSource = Make<FrenchCardSprite>("Template");
            source.BaseSprite = Make<AnySprite>("Base");
            source.BackSprites = new[] { Make<AnySprite>("Back") };
            source.Hearts = new FrenchCardKindSource { Sign = Make<AnySprite>("Heart") };
            // There is one sign place for the 2, so the card gets a single heart sign.
            source.N2SignPlaces = new[] { new GameObject("Places") };
            Make<AnySprite>("Place").transform.parent = source.N2SignPlaces[0].transform;
            var card = source.CreateCard(FrenchCardSource.Kinds.Hearts, FrenchCardSource.Letters.N2);
            Assert.Equal("Base(Clone)", card.BaseSprite.name);
            // The back and the sign are both parented to the cloned base.
            Assert.Same(card.BaseSprite.transform, card.BackSprite.transform.parent);
            Assert.Same(card.BaseSprite.transform, Assert.Single(card.SignSprites).transform.parent);
        }

        [Fact]
        public void ImportedRootGivesItsSpritesTheDepthAndDrawOrderOfTheirNames()
        {
            World.Globals();
            var root = Node("Imported", null).AddComponent<ImportedRoot>();
            var back = Node("Back", root.transform).AddComponent<SpriteRenderer>();
            // The "-z5" ending of a group's name puts its sprites at depth z 5.
            var hills = Node("Hills-z5", root.transform);
            var hill = Node("Hill", hills.transform).AddComponent<SpriteRenderer>();
            var tree = Node("Tree", hills.transform).AddComponent<SpriteRenderer>();
            var front = Node("Front", root.transform).AddComponent<SpriteRenderer>();
            root.gameObject.SetActive(true);
            EngineHost.Step(0.02f);
            var sprites = new[] { back, hill, tree, front };
            Assert.Equal(new[] { 0f, 5f, 5f, 5f }, sprites.Select(sprite => sprite.transform.position.z));
            // Draw order counts down from 0 in hierarchy order, and every sprite ends up directly
            // under the root.
            Assert.Equal(new[] { 0, -1, -2, -3 }, sprites.Select(sprite => sprite.sortingOrder));
            Assert.All(sprites, sprite => Assert.Same(root.transform, sprite.transform.parent));
        }

        #endregion

        [Fact]
        public void FpsDisplayAveragesAndReportsFrameTimes()
        {
            var display = Make<FPSDisplay>();
            display.AveragingRatio = 1f;
            // Frames of 1/32 s (31 ms, 32 fps) and 1/16 s (62 ms, 16 fps) give an average of 24
            // fps and 46 ms, with milliseconds cut to whole numbers. Minimum and maximum take fps
            // and milliseconds separately: 16 fps and 31 ms, 32 fps and 62 ms.
            EngineHost.Step(1f / 32f);
            EngineHost.Step(1f / 16f);
            Assert.Equal("FPS: [current:16/62ms]  [avg:24/46ms]  [min:16/31ms]  [max:32/62ms] ", FPSDisplay.Report());
            // The next report shows only the current frame.
            Assert.Equal("FPS: [current:16/62ms] ", FPSDisplay.Report());
        }

        /// <summary>
        /// Passes when the two vectors are less than the tolerance apart, and names both in the
        /// failure message.
        /// </summary>
        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
        {
            Assert.True((expected - actual).magnitude < tolerance, "expected " + expected + ", got " + actual);
        }
    }
}
