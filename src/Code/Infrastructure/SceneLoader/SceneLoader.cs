/*
 * LoadScene asks Unity's SceneManager to load the scene named by the enum value, then runs the
 * action SetupScenesInfo stored for that id.
 */
using System;
using System.Collections.Generic;

namespace Code.Infrastructure.SceneLoader
{
    // SceneLoaderGenerator writes SetupScenesInfo, which fills _scenesActions from every enum
    // marked [SceneIdEnum].
    public partial class SceneLoader
    {
        /// <summary>
        /// Boxed enum keys compare type as well as value, so Menu and another enum's 0 stay apart.
        /// </summary>
        private readonly Dictionary<Enum, Action> _scenesActions = new Dictionary<Enum, Action>();
        private readonly EventBus.EventBus _eventBus;

        public SceneLoader(EventBus.EventBus eventBus)
        {
            _eventBus = eventBus;
            SetupScenesInfo();
        }

        partial void SetupScenesInfo();

        public void LoadScene(Enum sceneId)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneId.ToString());
            _scenesActions[sceneId]();
        }
    }
}
