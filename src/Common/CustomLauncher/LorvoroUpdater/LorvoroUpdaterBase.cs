using System;
using System.IO;
using System.Threading.Tasks;
using MHLab.Patch.Core.Client;
using MHLab.Patch.Core.Client.IO;
using MHLab.Patch.Launcher.Scripts.Utilities;
using UnityEngine;

namespace RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater
{
    /// <summary>
    /// What both scenes' updaters share: LauncherDataBase shows the update's progress, log lines
    /// and elapsed time. The update runs off the main thread; its end comes back on the main one.
    /// </summary>
    public abstract class LorvoroUpdaterBase : MonoBehaviour
    {
        [SerializeField] private LauncherDataBase _launcherDataBase;

        protected UpdatingContext Context;

        public LauncherDataBase LauncherDataBase => _launcherDataBase;

        /// <summary>The install root is the parent of Application.dataPath, as in LorvoroLauncher.</summary>
        public void InitializeLauncher()
        {
            var settings = new LauncherSettings
            {
                RootPath = FilesManager.SanitizePath(Directory.GetParent(Application.dataPath).FullName),
                RemoteUrl = LauncherDataBase.RemoteUrl,
            };
            Context = new UpdatingContext(settings) { LocalizedMessages = new PritevanUpdaterMessages() };
            Context.ProgressChanged += LauncherDataBase.UpdateProgressChanged;
            Context.Downloader.DownloadComplete += LauncherDataBase.DownloadComplete;
            Context.RegisterUpdateStep(CreateUpdateStep(Context));
        }

        public void StartLauncher()
        {
            LauncherDataBase.StartTimer(UpdateDownloadSpeed);
            Task.Run(() =>
            {
                try
                {
                    Context.Update();
                    LauncherDataBase.InvokeDispatcher(UpdateCompleted);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    LauncherDataBase.InvokeDispatcher(() => UpdateFailed(e));
                }
                finally
                {
                    LauncherDataBase.StopTimer();
                }
            });
        }

        protected abstract IUpdater CreateUpdateStep(UpdatingContext context);

        protected abstract void UpdateCompleted();

        protected virtual void UpdateFailed(Exception e)
        {
            LauncherDataBase.Log(Context.LocalizedMessages.UpdateProcessFailed);
        }

        /// <summary>Gives the executable its execute rights, starts it, and quits this launcher.</summary>
        protected void StartApplicationAndQuit(string path, string arguments)
        {
            FilesManager.EnsureExecutePrivileges(path);
            ApplicationStarter.StartApplication(path, arguments);
            Application.Quit();
        }

        private void UpdateDownloadSpeed()
        {
            Context.Downloader.DownloadSpeedMeter.Tick();
            LauncherDataBase.SetDownloadSpeedText(Context.Downloader.DownloadSpeedMeter.FormattedDownloadSpeed);
        }
    }
}
