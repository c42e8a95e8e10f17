/*
 * Controls the pre-launcher scene: when created, it tries to fetch the remote UI config and load
 * the background and logo images into the view, then copies the remote URL and executable names
 * from the launcher config into the updater's data and starts the updater. LoadBackgroundImage
 * catches every exception, so a failed config fetch or image download is only logged and the
 * updater still starts. InitLauncherData runs before InitializeLauncher and StartLauncher, so
 * those calls see the configured values.
 */
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalreRo.Scripts.Common;
using RalreRo.Scripts.Common.Configs;
using RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater;
using RalreRo.Scripts.Core.SceneManager.Base;
using RalreRo.Scripts.Scene.RalreRo;

namespace RalreRo.Scripts.Scene.PreRalreRo
{
    public class PreRalreRoSceneController : BaseSceneController
    {
        [SerializeField] private LorvoroLauncherSceneView _view;
        [SerializeField] private RalreRoUpdater _updater;

        public override async UniTask OnCreateScene()
        {
            // Awaited first, so the updater starts only after both image loads have finished or
            // failed.
            await LoadBackgroundImage();

            InitLauncherData();
            _updater.InitializeLauncher();
            _updater.StartLauncher();
        }
        
        private void InitLauncherData()
        {
            var launcherDataBase = _updater.LauncherDataBase;
            var config = LauncherDataConfig.GetConfig();

            // Path.Combine can insert a backslash on Windows; Replace turns each one into '/' so
            // the result reads as a URL, e.g. "base" and "patch" give "base\patch", then
            // "base/patch".
            launcherDataBase.RemoteUrl = Path.Combine(config.BaseUrl, config.GamePatchRemoteLocation).Replace('\\', '/');
            launcherDataBase.LauncherExecutableName = config.LauncherExeName;
            launcherDataBase.GameExecutableName = config.GameExeName;
        }

        /// <summary>
        /// Nothing to release on teardown, so the task is already complete.
        /// </summary>
        public override UniTask OnDestroyScene()
        {
            return UniTask.CompletedTask;
        }
        
        private async UniTask LoadBackgroundImage()
        {
            // One try block covers the config fetch and both downloads, so any failure, including
            // one the view rethrows, ends the method with only a log entry.
            try
            {
                var uiConfig = await LorvoroLauncherUIRemoteConfig.GetLorvoroLauncherSceneConfig();
                var appConfig = LauncherDataConfig.GetConfig();

                // Looks up the same "01_RalreRo Background" and "01_RalreRo Logo"
                // entries as the launcher scene; a missing entry skips that image.
                var config = uiConfig.ImageConfigs.FirstOrDefault(x =>
                    x.GameObjectPath == "01_RalreRo Background");

                if (config != null)
                {
                    // URL is BaseUrl, then AssetRemoteLocation, then ImageString, joined by
                    // Path.Combine with '/' separators.
                    var url = Path.Combine(appConfig.BaseUrl, appConfig.AssetRemoteLocation);
                    url = Path.Combine(url, config.ImageString).Replace('\\', '/');
                    Debug.Log(url);
                    // The token is cancelled when this component is destroyed, abandoning the
                    // download if the scene goes away first; an exception here also skips the logo
                    // lookup below.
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
    }
}
