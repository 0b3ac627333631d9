/*
 * Loads a TestScene through the real loader, with the test class subscribed as handler for both
 * values and logging each call in _loaded, and runs SceneLoaderGenerator on small sources to check
 * what it emits.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Code.Infrastructure.Generators;
using Code.Infrastructure.SceneLoader;
using Xunit;

namespace Code.Tests
{
    [SceneIdEnum]
    public enum TestScene
    {
        First,
        Second
    }

    public class SceneLoaderTests : IOnFirstSceneLoadedHandler, IOnSecondSceneLoadedHandler
    {
        private readonly List<string> _loaded = new List<string>();

        void IOnFirstSceneLoadedHandler.OnFirstSceneLoaded() => _loaded.Add("First");

        void IOnSecondSceneLoadedHandler.OnSecondSceneLoaded() => _loaded.Add("Second");

        [Fact]
        public void LoadingASceneRunsOnlyItsHandler()
        {
            var eventBus = new Infrastructure.EventBus.EventBus();
            eventBus.Subscribe(this);

            // Only Second is loaded, so First's handler must stay silent though this object
            // implements it too.
            new SceneLoader(eventBus).LoadScene(TestScene.Second);

            Assert.Equal(new[] { "Second" }, _loaded);
        }

        [Fact]
        public void AnUnmarkedEnumGetsNoHandler()
        {
            // Without [SceneIdEnum] the generator must emit nothing.
            var result = GeneratorRun.Run(new SceneLoaderGenerator(), "namespace Game { public enum Plain { A } }");

            Assert.Empty(result.GeneratedSources);
        }

        [Fact]
        public void EnumsOutsideANamespaceOrInsideAClassAreKeyedByTheirFullNameAndShareTheHandler()
        {
            // A global Scene and a Scene nested in Game.Outer both have Menu: one
            // IOnMenuSceneLoadedHandler serves both, and each value gets its own entry under its
            // global:: name.
            var result = GeneratorRun.Run(new SceneLoaderGenerator(), @"
[SceneIdEnum] public enum Scene { Menu }
namespace Game { public class Outer { [SceneIdEnum] public enum Scene { Menu } } }");
            var generated = result.Generated("SceneLoader.Generated.g.cs");

            Assert.Single(Regex.Matches(generated, "interface IOnMenuSceneLoadedHandler"));
            Assert.Contains("_scenesActions.Add(global::Scene.Menu,", generated);
            Assert.Contains("_scenesActions.Add(global::Game.Outer.Scene.Menu,", generated);
        }
    }
}
