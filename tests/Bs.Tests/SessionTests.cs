using System.Linq;
using Union.Common;
using UnityEngine;
using Xunit;

namespace Bs.Tests
{
    public class SessionTests : Engine
    {
        class Crate : Item { }
        class Barrel : Item { }

        [Fact]
        public void ScenePausesTimeOnlyWhileTheApplicationIsPausedOrUnfocused()
        {
            var scene = Make<Scene>();
            scene.xFollowPause = false;
            EngineHost.Step(0.02f);
            Assert.True(scene.IsStarted);
            Assert.Equal(1f, Time.timeScale);

            EngineHost.SendApplicationPause(true);
            Assert.True(scene.IsPaused);
            Assert.Equal(0f, Time.timeScale);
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
            Assert.Throws<UnityException>(() => scene.UnpauseByItem(null));
            scene.TimeScale = 0.5f;
            Assert.Equal(0.5f, Time.timeScale);
        }

        [Fact]
        public void SceneEntersItsItemsAndExitsOrDestroysThem()
        {
            var scene = Make<Scene>();
            scene.xFollowPause = false;
            var crates = new[] { Child<Crate>(scene.transform), Child<Crate>(scene.transform) };
            var barrel = Child<Barrel>(scene.transform);
            EngineHost.Step(0.02f);

            Assert.Equal(3, scene.ItemsNumber);
            Assert.Equal(crates.OrderBy(c => c.name), scene.GetItemsOf<Crate>().OrderBy(c => c.name));
            Assert.Equal(3, scene.GetItemsOf<Item>().Length);
            Assert.All(scene.GetItemsOf<Item>(), item => Assert.Same(scene, item.GetScene()));

            scene.ExitItem(crates[0]);
            Assert.Null(crates[0].GetScene());
            Assert.Equal(new Item[] { crates[1], barrel }.OrderBy(i => i.name), scene.GetItemsOf<Item>().OrderBy(i => i.name));

            // an item from outside is moved into the scene's item container
            var outsider = Make<Barrel>("outsider");
            scene.EnterItemAsChild(outsider);
            Assert.Same(scene, outsider.GetScene());
            Assert.Same(outsider.Container.transform, outsider.transform.parent);
            Assert.Same(scene.transform, outsider.transform.parent.parent);
            Assert.Equal(2, scene.GetItemsOf<Barrel>().Length);

            scene.DisableScene();
            Assert.False(outsider.gameObject.activeInHierarchy);
            scene.EnableScene();
            Assert.True(outsider.gameObject.activeInHierarchy);

            scene.DestroyAllItems();
            EngineHost.Step(0.02f);
            Assert.Equal(0, scene.ItemsNumber);
            Assert.True(barrel == null && outsider == null && crates[1] == null);
            Assert.Throws<UnityException>(() => scene.EnterItemAsChild(crates[0]));
        }

        static T Child<T>(Transform parent) where T : Component
        {
            var child = new GameObject(typeof(T).Name + parent.childCount);
            child.transform.SetParent(parent, false);
            return child.AddComponent<T>();
        }
    }
}
