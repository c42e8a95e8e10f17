/*
 * Drives app startup once the singleton exists: it awaits Addressables setup through
 * AppAssetManager, then has AppSceneManager process the pre-launcher scene, and sets IsInited only
 * after both awaits complete.
 */
using Cysharp.Threading.Tasks;
using RalreRo.Scripts.Common.Singleton;
using RalreRo.Scripts.Core.SceneManager;
using RalreRo.Scripts.Core.SceneManager.Base;

namespace RalreRo.Scripts.Core
{
    public class AppMainManager : SingletonMonoBehaviour<AppMainManager>
    {
        private bool _isInited;
        private bool _isOpenGameUpdateScene;
        public bool IsInited => _isInited;

        protected override void OnCreateSingleton()
        {
            InitApp();
        }

        /// <summary>
        /// async void lets the synchronous OnCreateSingleton hook start the awaited sequence;
        /// nothing is returned for a caller to await or to catch exceptions from.
        /// </summary>
        async void InitApp()
        {
            await InitAsync();
        }

        async UniTask InitAsync()
        {
            await AppAssetManager.instance.InitManager();

            await AppSceneManager.instance.ProcessUnityScene(
                new CommonSceneContext("Assets/AssetBundles/local/scenes/00_PreRalreRoScene.unity"));

            _isInited = true;
        }
    }
}
