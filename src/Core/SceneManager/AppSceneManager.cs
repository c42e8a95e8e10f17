/*
 * Switches the app between Addressables-loaded Unity scenes one at a time and keeps the active
 * scene's context as shared state. Each switch shows a black cover, lets the old scene's
 * controller tear down, unloads the old scene instance, then passes the new context to the
 * serialized controller to load it. Returning to the top scene builds a context for a fixed asset
 * path and goes through the same switch.
 */
using Cysharp.Threading.Tasks;
using RalreRo.Scripts.Common.Singleton;
using RalreRo.Scripts.Common.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RalreRo.Scripts.Core.SceneManager.Base;

namespace RalreRo.Scripts.Core.SceneManager
{
    public class AppSceneManager : SingletonMonoBehaviour<AppSceneManager>
    {
        [SerializeField] private UnitySceneController _unitySceneController;
        
        private const string TOP_SCENE_NAME = "Assets/AssetBundles/local/scenes/00_PreRalreRoScene.unity";
        private BaseSceneContext _currentSceneContext;

        public async UniTask ProcessUnityScene(BaseSceneContext sceneContext, bool isForce = false)
        {
            // A request for the scene already active is skipped unless isForce is set; the first
            // call always proceeds because no context exists yet.
            if (isForce == false && _currentSceneContext != null && _currentSceneContext.GetSceneName == sceneContext.GetSceneName) return;
            
            MainUIManager.instance.ShowBlackCover();
            
            // Destroy Current Scene
            if (_currentSceneContext != null)
            {
                if (_currentSceneContext.GetSceneController)
                {
                    await _currentSceneContext.GetSceneController.OnDestroyScene();
                }

                // Need to be after scene destroy
                // Unload old bundles if there are any
                await Addressables.UnloadSceneAsync(_currentSceneContext.GetSceneInstance);
            }
            
            // Unity Scene only for now
            await _unitySceneController.ProcessScene(sceneContext);
            
            MainUIManager.instance.HideBlackCover();
            // The context is stored only after loading completes and the cover is hidden, so the
            // duplicate check compares against finished loads.
            _currentSceneContext = sceneContext;
        }

        
        public async UniTask BackToTopScene(bool isForce = false)
        {
            var context = new CommonSceneContext(TOP_SCENE_NAME);
            context.SetSceneType(BaseSceneContext.CustomSceneType.UNITY_SCENE);
            await ProcessUnityScene(context, isForce);
        }

        /// <summary>
        /// Runs in the editor when inspector values change; a missing controller is only logged,
        /// not blocked.
        /// </summary>
        private void OnValidate()
        {
            if (!_unitySceneController)
            {
                Debug.LogError("Unity Scene Controller Can not be null");
            }
        }
    }
}
