// Stand-in for the patch library's Unity launcher scripts (MHLab.Patch.Launcher.Scripts.*),
// written from the launcher's calls: LauncherBase runs the update off the main thread, and
// LauncherData shows its progress through the Dispatcher.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using MHLab.Patch.Core.Client;
using MHLab.Patch.Core.Client.IO;
using MHLab.Patch.Core.Client.Progresses;
using MHLab.Patch.Launcher.Scripts.UI;
using MHLab.Patch.Launcher.Scripts.Utilities;
using TMPro;
using UnityEngine;

namespace MHLab.Patch.Launcher.Scripts.UI
{
    public class ProgressBar : MonoBehaviour
    {
        public float Progress { get; set; }
    }

    public class Dialog : MonoBehaviour
    {
    }
}

namespace MHLab.Patch.Launcher.Scripts.Utilities
{
    public class NetworkChecker
    {
    }

    public static class ApplicationStarter
    {
        public static void StartApplication(string path, string arguments) =>
            Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false });
    }
}

namespace MHLab.Patch.Launcher.Scripts
{
    /// <summary>Runs queued actions on the main thread, each frame.</summary>
    public class Dispatcher : MonoBehaviour
    {
        readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

        public void Invoke(Action action) => _queue.Enqueue(action);

        private void Update()
        {
            while (_queue.TryDequeue(out var action)) action();
        }
    }

    public class LauncherData : MonoBehaviour
    {
        public Dispatcher Dispatcher;
        public ProgressBar ProgressBar;
        public TMP_Text ProgressPercentage;
        public TMP_Text DownloadSpeed;
        public TMP_Text ElapsedTime;
        public TMP_Text Logs;
        public bool LaunchAnywayOnError;
        public string LauncherExecutableName;
        public string GameExecutableName;

        Timer _timer;
        int _elapsed;

        public void StartTimer(Action updateDownloadSpeed)
        {
            _elapsed = 0;
            _timer = new Timer(_ =>
            {
                var elapsed = TimeSpan.FromSeconds(Interlocked.Increment(ref _elapsed));
                Dispatcher.Invoke(() =>
                {
                    ElapsedTime.text = elapsed.ToString(@"mm\:ss");
                    updateDownloadSpeed();
                });
            }, null, 1000, 1000);
        }

        public void StopTimer() => _timer?.Dispose();

        public void Log(string message) => Dispatcher.Invoke(() => Logs.text = message);

        public void UpdateProgressChanged(UpdateProgress progress)
        {
            var ratio = progress.TotalSteps > 0 ? (float)progress.CurrentSteps / progress.TotalSteps : 0;
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Progress = ratio;
                ProgressPercentage.text = (int)(ratio * 100) + "%";
            });
            Log(progress.StepMessage);
        }
    }

    /// <summary>
    /// Creates the settings and the context on Awake (OverrideSettings, then Initialize); on Start
    /// runs the registered steps off the main thread, then UpdateCompleted or UpdateFailed there too.
    /// A step that left the context dirty ends the run without completing it.
    /// </summary>
    public abstract class LauncherBase : MonoBehaviour
    {
        public LauncherData Data;
        protected UpdatingContext Context;
        protected NetworkChecker NetworkChecker;

        protected abstract string UpdateProcessName { get; }
        protected abstract void OverrideSettings(ILauncherSettings settings);
        protected abstract void Initialize(UpdatingContext context);
        protected abstract void UpdateStarted();
        protected abstract void UpdateDownloadSpeed();
        protected abstract void UpdateCompleted();
        protected abstract void UpdateFailed(Exception e);
        protected abstract void UpdateRestartNeeded(string executableName = "");
        protected abstract void StartApp();

        protected void EnsureExecutePrivileges(string path) => FilesManager.EnsureExecutePrivileges(path);

        private void Awake()
        {
            var settings = new LauncherSettings();
            OverrideSettings(settings);
            Context = new UpdatingContext(settings);
            Context.ProgressChanged += Data.UpdateProgressChanged;
            Initialize(Context);
        }

        private void Start()
        {
            UpdateStarted();
            Task.Run(() =>
            {
                try
                {
                    Context.Update();
                    if (!Context.IsDirty(out _, out _)) UpdateCompleted();
                }
                catch (Exception e)
                {
                    UpdateFailed(e);
                }
                finally
                {
                    Data.StopTimer();
                }
            });
        }
    }
}
