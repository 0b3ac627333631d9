using System;
using Code.Infrastructure.SceneLoader;

namespace Code.Gameplay
{
    [SceneIdEnum]
    public enum SceneId
    {
        Menu,
        Level
    }

    // Handles both scenes, so one subscription shows which handler each load raises.
    public class SceneHandler : IOnMenuSceneLoadedHandler, IOnLevelSceneLoadedHandler
    {
        public void OnMenuSceneLoaded() => Console.WriteLine("OnMenuSceneLoaded ran for Menu");

        public void OnLevelSceneLoaded() => Console.WriteLine("OnLevelSceneLoaded ran for Level");
    }
}
