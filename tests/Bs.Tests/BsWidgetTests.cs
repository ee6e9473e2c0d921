/*
 * Tests of the Bs UI widgets run under HostEngine. Each test builds objects with Node or Add,
 * fills their fields, and only then switches them on with Run, which plays one 0.02 s frame. Input
 * goes through EngineHost (mouse in screen pixels, keys, screen size), and each
 * Host.Execute("frames 1") advances one frame so the widgets react. Button tests drive the
 * tutorial button of a running game from RunGame. The other tests first build the desktop camera
 * globals with Camera, because frame layout and the fader are placed from that camera's view.
 */
using System;
using Bs;
using UnityEngine;
using Union.Common;
using Union.Visuals;
using Xunit;

namespace Bs.Tests
{
    /// <summary>The Bs UI widgets: the buttons as the game runs them, the frame layout against the camera's view, and
    /// the fader.</summary>
    public class BsWidgetTests : HostEngine
    {
        // Switches the object on and runs its first frame, as a scene starts it.
        void Run(Component root)
        {
            root.gameObject.SetActive(true);
            EngineHost.Step(0.02f);
            // Logged collects the engine's output. A line starting with "Exception" means
            // something threw during this first frame, and the test fails here instead of at a
            // later, confusing value.
            Assert.DoesNotContain(Logged, line => line.StartsWith("Exception"));
        }

        // Globals with the desktop platform, its orthographic main camera (16 by 9 units of view at 1280 by 720) and the
        // event system, run.
        OrthoCamera Camera()
        {
            // The camera sits under its globals object, so switching on the camera's parent starts
            // the globals, the camera and the event system together in one frame.
            var camera = CameraGlobals<BsGlobals, BsPlatformGlobals>();
            Run(camera.transform.parent);
            return camera;
        }

        static T Add<T>(string name, Transform parent) where T : Component
        {
            // The component is added before the object is switched on, so tests can set its fields
            // before it starts.
            return Node(name, parent).AddComponent<T>();
        }

        #region buttons in the game

        // The first level's tutorial, whose OK button closes it.
        BsButton TutorialButton()
        {
            // RunGame steps the game until the predicate holds: gameplay has begun and the
            // tutorial button is in StandBy, ready for input, so the tests start from a button
            // that has finished appearing.
            return RunGame(game => game.Action == BsGame.Actions.GamePlay && game.Game.TutorialPlayButton.Action == BsButton.Actions.StandBy).Game.TutorialPlayButton;
        }

        // The mouse at a point of the world, then a frame.
        void Mouse(Vector2 worldPoint, bool isDown)
        {
            var camera = (OrthoCamera)BsGlobals.Current.MainCamera;
            // SetMouse takes screen pixels, so the world point goes world to view to screen
            // through the same orthographic camera the game uses to find what is under the
            // pointer.
            EngineHost.SetMouse(camera.ViewToScreenPoint(camera.WorldToViewPoint(worldPoint)), isDown);
            // One frame per call, so each state change of the button can be checked on its own.
            Host.Execute("frames 1");
        }

        [Fact]
        public void ButtonUnderTheMouseGoesOverPressedAndReleasedForTheGame()
        {
            var button = TutorialButton();
            Vector2 center = button.InteractiveRect.center;
            Mouse(center, false);
            Assert.Equal(BsButton.Actions.Over, button.Action);
            Mouse(center, true);
            Assert.Equal(BsButton.Actions.Pressed, button.Action);
            // IsPressedOnce is true on the frame of the press itself.
            Assert.True(button.IsPressedOnce);
            Mouse(center, false);
            // Releasing over the button fires it, and the tutorial's button then goes to
            // Disappearing rather than back to StandBy.
            Assert.Equal(BsButton.Actions.Disappearing, button.Action);
        }

        [Fact]
        public void PressLeftOffTheButtonIsDroppedAndItsKeyPressesIt()
        {
            var button = TutorialButton();
            Vector2 center = button.InteractiveRect.center;
            Mouse(center, true);
            // Two units up leaves the InteractiveRect while the mouse is still held, and the
            // button drops from Pressed back to StandBy.
            Mouse(center + new Vector2(0f, 2f), true);
            Assert.Equal(BsButton.Actions.StandBy, button.Action);
            Mouse(center + new Vector2(0f, 2f), false);
            Assert.Equal(BsButton.Actions.StandBy, button.Action);
            // A release off the button after a dropped press does not count as a click.
            Assert.False(button.IsReleasedOnce);

            // The key is assigned while the test runs. Holding it gives PressedByKey, and letting
            // go fires the button just as a mouse release does.
            button.key = KeyCode.Alpha6;
            EngineHost.SetKey(KeyCode.Alpha6, true);
            Host.Execute("frames 1");
            Assert.Equal(BsButton.Actions.PressedByKey, button.Action);
            EngineHost.SetKey(KeyCode.Alpha6, false);
            Host.Execute("frames 1");
            Assert.Equal(BsButton.Actions.Disappearing, button.Action);
        }

        #endregion

        #region buttons on their own

        [Fact]
        public void TextButtonFitsItsBackgroundAndInteractiveRectToItsText()
        {
            Camera();
            var button = Add<BsTextButton>("button", null);
            button.ContainerRect = new Rect(-0.5f, -0.25f, 1f, 0.5f);
            // TextBorder 0.25 on each side, so Width is the text's width plus 0.5.
            button.TextBorder = 0.25f;
            button.MaxWidth = 4f;
            button.Sprite = Add<AnySprite>("sprite", button.transform);
            var background = Node("background", button.transform).AddComponent<SpriteRenderer>();
            background.drawMode = SpriteDrawMode.Sliced;
            background.size = new Vector2(1f, 0.5f);
            button.BGSprite = background.gameObject.AddComponent<AnySprite>();
            button.TextSprite = Add<TextMeshProSprite>("text", button.transform);
            Run(button);

            button.Text = "Play";
            float width = button.TextSprite.TextSize.x + 0.5f;
            Assert.Equal(width, button.Width, 3);
            // The sliced background is wider than Width by BGSideSize.
            Assert.Equal(width + button.BGSideSize, background.size.x, 3);
            Assert.Equal(-0.5f - width / 2f, button.ContainerRect.x, 3);
            // The container grows by Width and stays centred: with text 2 wide, Width is 2.5, x
            // goes from -0.5 to -1.75 and the width from 1 to 3.5.
            Assert.Equal(1f + width, button.ContainerRect.width, 3);

            button.Text = "Play the next level";
            // Long text is capped at MaxWidth 4, so the container width is 1 + 4 = 5.
            Assert.Equal(4f, button.Width);
            Assert.Equal(5f, button.ContainerRect.width, 3);
        }

        [Fact]
        public void CheckboxShowsItsOnOrOffSprite()
        {
            Camera();
            var checkbox = Add<BsCheckboxButton>("checkbox", null);
            checkbox.DefaultIsOn = true;
            checkbox.Sprite = Add<AnySprite>("sprite", checkbox.transform);
            checkbox.OnSprite = Add<AnySprite>("on", checkbox.Sprite.transform);
            checkbox.OffSprite = Add<AnySprite>("off", checkbox.Sprite.transform);
            Run(checkbox);
            // the game fades the button in, which shows every sprite under it, then refreshes it
            checkbox.Transparency = 0.5f;
            checkbox.Refresh();
            // Refresh reapplies DefaultIsOn, so the off sprite is hidden again after the fade
            // showed it.
            Assert.True(checkbox.OnSprite.gameObject.activeSelf);
            Assert.False(checkbox.OffSprite.gameObject.activeSelf);

            // Setting IsOn swaps the two sprites at once, with no Refresh call.
            checkbox.IsOn = false;
            Assert.False(checkbox.OnSprite.gameObject.activeSelf);
            Assert.True(checkbox.OffSprite.gameObject.activeSelf);
        }

        #endregion

        #region frame layout

        // A canvas over the whole view, switched on by Show.
        static BsFrameCanvas Canvas()
        {
            var canvas = Add<BsFrameCanvas>("Canvas", null);
            // RelativeSize one makes the canvas cover the camera's whole view.
            canvas.gameObject.AddComponent<BsFrameCanvasTransform>().RelativeSize = Vector2.one;
            canvas.gameObject.AddComponent<BsFrameCanvasCameraComponent>();
            return canvas;
        }

        static BsFrameTransform Item(BsFrameCanvas canvas, Vector2 relativeOffset, Vector2 canvasOffset)
        {
            var item = Add<BsFrameTransform>("item", canvas.transform);
            // RelativeOffset is a point of the canvas in shares of its size, with (1, 1) the top
            // right corner. CanvasOffset is then added in world units, so (-1, -0.5) puts the item
            // 1 left of and 0.5 below that corner.
            item.RelativeOffset = relativeOffset;
            item.CanvasOffset = canvasOffset;
            return item;
        }

        // The canvas started, then loaded and laid out as BsGame does with its canvases.
        void Show(BsFrameCanvas canvas)
        {
            Run(canvas);
            canvas.LoadComponent();
            canvas.Transform.LoadHy();
            // Item positions and scales are only set after RefreshAllTransform, so tests assert
            // only after Show.
            canvas.Transform.RefreshAllTransform();
        }

        [Fact]
        public void FrameItemsKeepTheirPlaceInTheCameraViewAsTheScreenChanges()
        {
            var camera = Camera();
            var canvas = Canvas();
            var corner = Item(canvas, new Vector2(1f, 1f), new Vector2(-1f, -0.5f));
            Show(canvas);
            Rect view = camera.GetViewRectOfFullScreen();
            Assert.Equal(new Vector2(view.xMax - 1f, view.yMax - 0.5f), (Vector2)corner.transform.position);

            // A wider screen at the same height widens the orthographic view. The next step lays
            // the canvas out again with no second Show, and the corner follows the new right edge.
            EngineHost.SetScreen(2100, 720);
            EngineHost.Step(0.02f);
            Rect wide = camera.GetViewRectOfFullScreen();
            Assert.True(wide.width > view.width);
            Assert.Equal(wide.xMax - 1f, corner.transform.position.x, 3);
            Assert.Equal(wide.yMax - 0.5f, corner.transform.position.y, 3);
        }

        [Fact]
        public void FrameItemsAreScaledToTheirShareOfTheView()
        {
            var camera = Camera();
            var canvas = Canvas();
            var bar = Item(canvas, new Vector2(0.5f, 0f), Vector2.zero);
            bar.RelativeSize = new Vector2(0.5f, 0f);
            bar.CanvasSize = new Vector2(16f, 0f);
            var box = Item(canvas, new Vector2(0.5f, 0.5f), Vector2.zero);
            box.RelativeSize = new Vector2(1f, 1f);
            box.CanvasSize = new Vector2(32f, 12f);
            var marker = Item(canvas, new Vector2(0f, 0.5f), Vector2.zero);
            marker.RelativeSize = new Vector2(0.25f, 0f);
            marker.CanvasSize = new Vector2(1f, 0f);
            marker.isOnlyPositioning = true;
            Show(canvas);
            Rect view = camera.GetViewRectOfFullScreen();

            // The bar takes 0.5 of the 16-unit view width, 8 units, over a CanvasSize of 16, so
            // its scale is 8 / 16 = 0.5 on all three axes.
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), bar.transform.localScale);
            // CanvasRect is 16 canvas units wide, centred on x 0, and sits on the bottom of the
            // view because its relative y is 0.
            Assert.Equal(new Rect(-8f, view.yMin, 16f, 0f), bar.CanvasRect);
            // The box would get 16 / 32 = 0.5 across and 9 / 12 = 0.75 up, and it takes the
            // smaller, so it fits the view without distortion.
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), box.transform.localScale);
            Assert.Equal(Vector3.one, marker.transform.localScale);
            // isOnlyPositioning keeps the marker's scale at one. Its rect is still widened: a
            // quarter of the view plus CanvasSize 1, 4 + 1 = 5.
            Assert.Equal(view.width * 0.25f + 1f, marker.CanvasRect.width, 3);
            Assert.Equal(view.xMin, marker.transform.position.x, 3);
        }

        #endregion

        #region fader

        [Fact]
        public void FaderCoversTheViewInTheSavedColourAndFadesOverItsTime()
        {
            // The tag is defined before it is assigned to the persistence object.
            EngineHost.DefineTags("PersistenceGlobals");
            // The fade colour is static, set here before any fader exists, and the fader takes it
            // when it starts.
            BsPersistenceGlobals.FadeColor = Color.red;
            var persistence = Add<BsPersistenceGlobals>("PersistenceGlobals", null);
            persistence.gameObject.tag = "PersistenceGlobals";
            var fader = Add<BsFader>("Fader", persistence.transform);
            fader.DefaultTime = 0.5f;
            fader.Sprite = Add<AnySprite>("sprite", fader.transform);
            persistence.Fader = fader;
            // The persistence globals are switched on before Camera() plays the first frame, so
            // the fader starts in that same frame as the camera.
            persistence.gameObject.SetActive(true);
            var camera = Camera();

            Assert.True(fader.IsFadedOut);
            // The fader's sprite sits in front of the camera, at the camera's position moved
            // DistanceToCamera along z.
            Assert.Equal(camera.transform.position + new Vector3(0f, 0f, fader.DistanceToCamera), fader.Sprite.transform.position);
            Assert.Equal(Color.red, fader.Sprite.Color);
            // Faded out means fully covered: transparency 1.
            Assert.Equal(1f, fader.Sprite.LocalTransparency);

            fader.IsIn = true;
            EngineHost.Step(0.02f);
            EngineHost.Step(0.2f);
            Assert.True(fader.IsFading);
            // 0.6 is 1 less 0.2 / 0.5 of the fade time. Only the 0.2 s step counts, so the 0.02 s
            // frame after the request adds no fade.
            Assert.Equal(0.6f, fader.Sprite.LocalTransparency, 3);

            fader.IsOut = true;
            EngineHost.Step(0.02f);
            EngineHost.Step(0.1f);
            // 0.76 matches 0.6, less 0.04 as the fade in runs on through the 0.02 s frame, plus
            // 0.1 / 0.5 = 0.2 for the fading out. A reversal starts from the current transparency,
            // not from an end.
            Assert.Equal(0.76f, fader.Sprite.LocalTransparency, 3);
            fader.IsIn = true;
            EngineHost.Step(0.02f);
            EngineHost.Step(0.5f);
            Assert.True(fader.IsFadedIn);
            // After a finished fade in, the cover sprite is switched off rather than left at zero.
            Assert.False(fader.Sprite.gameObject.activeSelf);
        }

        #endregion
    }
}
