using Cysharp.Threading.Tasks;
using MHLab.Patch.Core.Client;
using MHLab.Patch.Core.IO;
using RalreRo.Scripts.Core.SceneManager;
using RalreRo.Scripts.Core.SceneManager.Base;

namespace RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater
{
    /// <summary>
    /// The pre-launcher scene's updater: repairs the launcher's own files, then restarts the
    /// launcher when some were replaced, or else opens the launcher scene.
    /// </summary>
    public class RalreRoUpdater : LorvoroUpdaterBase
    {
        private const string LAUNCHER_SCENE_NAME = "Assets/AssetBundles/local/scenes/01_RalreRoScene.unity";

        protected override IUpdater CreateUpdateStep(UpdatingContext context)
        {
            return new Repairer(context);
        }

        protected override void UpdateCompleted()
        {
            if (Context.IsDirty(out _, out _))
            {
                LauncherDataBase.Log(Context.LocalizedMessages.UpdateRestartNeeded);
                StartApplicationAndQuit(PathsManager.Combine(Context.Settings.RootPath, LauncherDataBase.LauncherExecutableName), "");
                return;
            }

            LauncherDataBase.Log(Context.LocalizedMessages.UpdateProcessCompleted);
            AppSceneManager.instance.ProcessUnityScene(new CommonSceneContext(LAUNCHER_SCENE_NAME)).Forget();
        }
    }
}
