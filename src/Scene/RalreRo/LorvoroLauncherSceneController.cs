/*
 * Runs the launcher scene: Start shows a cover image, awaits the remote background and logo, hides
 * the cover, then configures and starts the updater and routes the view's start button to the
 * updater's StartGame. When the updater reports completion, the upgrade information is hidden and
 * the start button shown; the failure subscription takes no action. LoadBackgroundImage is called
 * both from InitView and from OnCreateScene.
 */
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using RalreRo.Scripts.Common;
using RalreRo.Scripts.Common.Configs;
using RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater;
using RalreRo.Scripts.Core.SceneManager.Base;

namespace RalreRo.Scripts.Scene.RalreRo
{
    public class LorvoroLauncherSceneController : BaseSceneController
    {
        [SerializeField] private LorvoroLauncherSceneView _view;
        [SerializeField] private PritevanGameUpdater _updater;

        void Start()
        {
            // The cover stays up until both image loads have finished or failed.
            _view.ShowCoverImg(true);
            // Forget runs InitView without awaiting it, so Start returns at once.
            InitView().Forget();
        }

        async UniTask InitView()
        {
            await LoadBackgroundImage();
            
            _view.ShowCoverImg(false);

            // Data is set before InitializeLauncher and StartLauncher below.
            InitLauncherData();
            
            // AddTo ties each subscription to this component, so they end when it is destroyed.
            _view.OnClickStartButtonAsObservable.Subscribe(x => { StartGameApp(); }).AddTo(this);

            _updater.OnUpdateCompleteAsObservable.Subscribe(x =>
            {
                _view.ShowUpgradeInformation(false);
                _view.ShowStartGameButton(true);
            }).AddTo(this);

            _updater.OnUpdateFailedAsObservable.Subscribe(x =>
            {
            }).AddTo(this);

            _updater.InitializeLauncher();
            _updater.StartLauncher();
        }

        private void InitLauncherData()
        {
            var launcherDataBase = _updater.LauncherDataBase;
            var config = LauncherDataConfig.GetConfig();

            // Unlike LorvoroLauncher.Initialize, this always joins GamePatchRemoteLocation; when
            // it is empty, Path.Combine returns BaseUrl unchanged.
            launcherDataBase.RemoteUrl = Path.Combine(config.BaseUrl, config.GamePatchRemoteLocation).Replace('\\', '/');
            launcherDataBase.LauncherExecutableName = config.LauncherExeName;
            launcherDataBase.GameExecutableName = config.GameExeName;
        }

        void StartGameApp()
        {
            _updater.StartGame();
        }

        public override async UniTask OnCreateScene()
        {
            await LoadBackgroundImage();
        }

        private async UniTask LoadBackgroundImage()
        {
            try
            {
                var uiConfig = await LorvoroLauncherUIRemoteConfig.GetLorvoroLauncherSceneConfig();
                var appConfig = LauncherDataConfig.GetConfig();

                var config = uiConfig.ImageConfigs.FirstOrDefault(x =>
                    x.GameObjectPath == "01_RalreRo Background");

                // A missing entry skips only that image; the logo is still looked up.
                if (config != null)
                {
                    // The URL is BaseUrl, then AssetRemoteLocation, then the entry's ImageString,
                    // joined by Path.Combine with '/' separators.
                    var url = Path.Combine(appConfig.BaseUrl, appConfig.AssetRemoteLocation);
                    url = Path.Combine(url, config.ImageString).Replace('\\', '/');
                    Debug.Log(url);
                    // The view rethrows download errors, so a failed background ends the method
                    // here and the logo is not loaded.
                    await _view.LoadBackground(url, this.GetCancellationTokenOnDestroy());
                }

                config = uiConfig.ImageConfigs.FirstOrDefault(x =>
                    x.GameObjectPath == "01_RalreRo Logo");

                if (config != null)
                {
                    var url = Path.Combine(appConfig.BaseUrl, appConfig.AssetRemoteLocation);
                    url = Path.Combine(url, config.ImageString).Replace('\\', '/');
                    Debug.Log(url);
                    await _view.LoadLogo(url, this.GetCancellationTokenOnDestroy());
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>
        /// Nothing to release on teardown, so the task is already complete.
        /// </summary>
        public override UniTask OnDestroyScene()
        {
            return UniTask.CompletedTask;
        }
    }
}
