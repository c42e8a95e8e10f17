using UnityEngine.ResourceManagement.ResourceProviders;

namespace RalreRo.Scripts.Core.SceneManager.Base
{
    /// <summary>
    /// A scene to process, by its Addressables key; the controller and the loaded instance are
    /// recorded once the scene is loaded.
    /// </summary>
    public abstract class BaseSceneContext
    {
        public enum CustomSceneType
        {
            UNITY_SCENE,
        }

        private readonly string _sceneName;
        private CustomSceneType _sceneType = CustomSceneType.UNITY_SCENE;
        private BaseSceneController _sceneController;
        private SceneInstance _sceneInstance;

        protected BaseSceneContext(string sceneName)
        {
            _sceneName = sceneName;
        }

        public string GetSceneName => _sceneName;
        public BaseSceneController GetSceneController => _sceneController;
        public SceneInstance GetSceneInstance => _sceneInstance;

        public void SetSceneType(CustomSceneType sceneType)
        {
            _sceneType = sceneType;
        }

        public void SetLoadedScene(BaseSceneController sceneController, SceneInstance sceneInstance)
        {
            _sceneController = sceneController;
            _sceneInstance = sceneInstance;
        }
    }
}
