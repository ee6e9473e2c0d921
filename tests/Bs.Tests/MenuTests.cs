using System.Collections.Generic;
using Bs;
using UnityEngine;
using Union.Common;
using Union.Menu;
using Xunit;

namespace Bs.Tests
{
    /// <summary>
    /// A menu scene as the editor would hold it: Globals with the desktop platform, BsPersistenceGlobals and a
    /// MenuControlScene with a plain default transition ("Fade"). Everything is built inactive and switched on by Run.
    /// </summary>
    public abstract class MenuWorld : Engine
    {
        protected readonly List<string> Log = new List<string>();
        protected GameObject GlobalsObject, PersistenceObject, MenusObject;
        protected Globals Globals;
        protected BsPersistenceGlobals Persistence;
        protected MenuControlScene Control;
        protected MenuTransition Fade;

        protected MenuWorld()
        {
            EngineHost.Log = Log.Add;
            EngineHost.DefineTags("Globals", "PersistenceGlobals");
            GlobalsObject = Node("Globals", null);
            GlobalsObject.tag = "Globals";
            Globals = GlobalsObject.AddComponent<BsGlobals>();
            Node("Desktop", GlobalsObject.transform).AddComponent<BsPlatformGlobals>().Platform = Globals.Platforms.Desktop;

            PersistenceObject = Node("PersistenceGlobals", null);
            PersistenceObject.tag = "PersistenceGlobals";
            Persistence = PersistenceObject.AddComponent<BsPersistenceGlobals>();

            MenusObject = Node("Menus", null);
            Control = MenusObject.AddComponent<MenuControlScene>();
            Fade = Node("Fade", MenusObject.transform).AddComponent<MenuTransition>();
            Control.DefaultTransition = Fade;
            Control.Targets = new MenuTarget[0];
        }

        protected static GameObject Node(string name, Transform parent)
        {
            var node = new GameObject(name);
            if (parent == null)
                node.SetActive(false);
            else
                node.transform.SetParent(parent, false);
            return node;
        }

        protected T Add<T>(string name, Transform parent = null) where T : Component
        {
            return Node(name, parent ?? MenusObject.transform).AddComponent<T>();
        }

        protected void Target(string name, Menu menu = null, string sceneName = null, string menuName = null, string transitionType = null)
        {
            var targets = new List<MenuTarget>(Control.Targets);
            targets.Add(new MenuTarget { Name = name, Menu = menu, SceneName = sceneName, MenuName = menuName, TransitionType = transitionType });
            Control.Targets = targets.ToArray();
        }

        /// <summary>Switches the scene on and runs its first frame.</summary>
        protected void Run()
        {
            GlobalsObject.SetActive(true);
            PersistenceObject.SetActive(true);
            MenusObject.SetActive(true);
            Step();
        }

        protected static void Step(float seconds = 0.02f, float frame = 0.02f)
        {
            for (float time = 0f; time < seconds - 0.0001f; time += frame)
                EngineHost.Step(frame);
        }

        protected void AssertNoException()
        {
            Assert.Null(Log.Find(line => line.StartsWith("Exception")));
        }

        /// <summary>Lets the running transition end (a plain transition waits for this) and the next menu open.</summary>
        protected void Finish()
        {
            Control.FinishTransition();
            Step();
        }
    }

    public class MenuTests : MenuWorld
    {
        [Fact]
        public void Probe()
        {
            var main = Add<Menu>("Main");
            var options = Add<Menu>("Options");
            Control.FirstMenu = main;
            Target("options", options);
            Run();
            AssertNoException();
            Assert.Equal(main, Control.ActiveMenu);
            Assert.True(main.gameObject.activeSelf);
            Assert.False(options.gameObject.activeSelf);
            main.TransitionTo("options");
            Step(0.5f);
            Assert.Equal(Fade, Control.ActiveTransition);
            Finish();
            Assert.Equal(options, Control.ActiveMenu);
            AssertNoException();
        }
    }
}
