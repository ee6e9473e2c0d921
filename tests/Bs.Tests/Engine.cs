using System;
using System.Collections.Generic;
using System.IO;
using Bs.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Union.Common;
using Union.Visuals;
using Xunit;
using Platforms = Union.Common.Globals.Platforms;

// The engine stand-in is one static world: the tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bs.Tests
{
    /// <summary>Starts each test on an empty engine with its own persistent data folder.</summary>
    public abstract class Engine : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test, so persistent data never carries over.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "bs-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>The engine's log lines of this test.</summary>
        protected readonly List<string> Logged = new List<string>();

        protected Engine()
        {
            Directory.CreateDirectory(DataPath);
            EngineHost.PersistentDataPath = DataPath;
            // The engine's log lines go to Logged.
            EngineHost.Log = Logged.Add;
            EngineHost.Reset();
        }

        public virtual void Dispose()
        {
            EngineHost.Reset();
            // A folder that cannot be deleted is left behind rather than failing the test.
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        /// <summary>A component on a new live object, awake as Unity would have it.</summary>
        protected static T Make<T>(string name = null) where T : Component
        {
            // The object is live, so the component wakes before any field is set.
            return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
        }

        /// <summary>A new object under the parent; with no parent, an inactive root, so that its components wake with
        /// their fields set when it is switched on, as a scene starts them.</summary>
        protected internal static GameObject Node(string name, Transform parent)
        {
            var node = new GameObject(name);
            if (parent == null)
                node.SetActive(false);
            else
                node.transform.SetParent(parent, false);
            return node;
        }

        // An inactive root tagged and named by the tag.
        static GameObject NewRoot(string tag)
        {
            // Tags must be defined before they can be given to an object.
            EngineHost.DefineTags("Globals", "PersistenceGlobals");
            var root = Node(tag, null);
            root.tag = tag;
            return root;
        }

        /// <summary>An inactive TGlobals tagged "Globals", with a TPlatform child for each platform.</summary>
        protected internal static TGlobals NewGlobals<TGlobals, TPlatform>(params Platforms[] platforms) where TGlobals : Globals where TPlatform : PlatformGlobals
        {
            var globals = NewRoot("Globals").AddComponent<TGlobals>();
            foreach (var platform in platforms)
                Node(platform.ToString(), globals.transform).AddComponent<TPlatform>().Platform = platform;
            return globals;
        }

        /// <summary>An inactive BsGlobals tagged "Globals", with a BsPlatformGlobals child for each platform.</summary>
        protected static BsGlobals NewGlobals(params Platforms[] platforms)
        {
            return NewGlobals<BsGlobals, BsPlatformGlobals>(platforms);
        }

        /// <summary>An inactive BsPersistenceGlobals tagged "PersistenceGlobals".</summary>
        protected internal static BsPersistenceGlobals NewPersistence()
        {
            return NewRoot("PersistenceGlobals").AddComponent<BsPersistenceGlobals>();
        }

        /// <summary>Inactive Globals (a TGlobals) with the desktop platform (a TPlatform) and the event system, whose main
        /// camera is an orthographic OrthoCamera tagged "MainCamera" with 16 by 9 units of view (at 1280 by 720) around
        /// (0, 0); gives the camera.</summary>
        protected internal static OrthoCamera CameraGlobals<TGlobals, TPlatform>(DropShadowLight shadowerLight = null) where TGlobals : Globals where TPlatform : PlatformGlobals
        {
            var globals = NewGlobals<TGlobals, TPlatform>(Platforms.Desktop);
            Node("EventSystem", globals.transform).AddComponent<EventSystem>();
            var cameraObject = Node("Main Camera", globals.transform);
            cameraObject.tag = "MainCamera";
            // At z -10 the camera looks at objects on z 0.
            cameraObject.transform.localPosition = new Vector3(0f, 0f, -10f);
            cameraObject.AddComponent<Camera>().orthographic = true;
            var camera = cameraObject.AddComponent<OrthoCamera>();
            camera.ViewDesignSize = camera.ViewCoreSize = new Vector2(16f, 9f);
            // true includes inactive children: the globals are still inactive.
            globals.GetComponentInChildren<TPlatform>(true).MainCamera = camera;
            globals.GlobalCamera = camera;
            globals.GlobalShadowerLight = shadowerLight;
            return camera;
        }
    }

    /// <summary>The game the host builds, started on the first run and played frame by frame, with the engine's log.</summary>
    public abstract class HostEngine : Engine
    {
        protected GameHost Host;

        /// <summary>The game started by the host and run until the condition holds (a minute of frames at most).</summary>
        protected BsGame RunGame(Func<BsGame, bool> until)
        {
            // The host is started once and kept for later calls.
            if (Host == null)
            {
                Host = new GameHost();
                Host.Start(DataPath);
            }
            BsGame game = null;
            // 3600 frames: a minute at 60 frames a second.
            for (int frame = 0; frame < 3600; frame++)
            {
                game = UnityEngine.Object.FindObjectOfType<BsGame>();
                if (game != null && until(game))
                {
                    // Reaching the condition still fails if an exception was logged.
                    Assert.DoesNotContain(Logged, line => line.StartsWith("Exception"));
                    return game;
                }
                Host.Execute("frames 1");
            }
            throw new Xunit.Sdk.XunitException("The game did not get there: " + (game == null ? "no game" : game.Action.ToString()));
        }
    }
}
