using MHLab.Patch.Core.Client.Progresses;
using MHLab.Patch.Launcher.Scripts;
using MHLab.Patch.Launcher.Scripts.UI;
using System;
using System.Threading;
using TMPro;
using UnityEngine;

namespace RalreRo.Scripts.Common.CustomLauncher.Base
{
    /// <summary>
    /// Class containing the base UI logic of Lorvoro Launcher.
    /// </summary>
    public class RalreRoUIBase : MonoBehaviour
    {
        [SerializeField] protected Dispatcher _dispatcher;
        [SerializeField] protected ProgressBar _progressBar;
        [SerializeField] protected TMP_Text _downloadSpeed;
        [SerializeField] protected TMP_Text _progressPercentage;
        [SerializeField] protected TMP_Text _logs;
        [SerializeField] protected TMP_Text _elapsedTime;
        [SerializeField] protected Dialog _dialog;
        [SerializeField] protected TMP_Text _sizeProgress;
        [SerializeField] protected TMP_Text _softwareVersion;
        
        protected Timer Timer;
        protected int Elapsed;

        public Dialog Dialog => _dialog;
        
        /// <summary>
        /// Runs once when the component starts, so every label begins at its zero value before any
        /// download reports progress.
        /// </summary>
        private void Start()
        {
            ResetComponents();
        }
        
        /// <summary>
        /// Callback which get called after the download complete event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public virtual void DownloadComplete(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Callback which get called after the update progress changes.
        /// </summary>
        /// <param name="e"></param>
        public virtual void UpdateProgressChanged(UpdateProgress e)
        {
        }

        /// <summary>
        /// Write logs in the UI
        /// </summary>
        /// <param name="message"></param>
        public virtual void Log(string message)
        {
            // With no dispatcher the message is dropped. Each message replaces the log text rather
            // than appending to it.
            if (_dispatcher != null)
            {
                _dispatcher.Invoke(() => SetLogText(message));
            }
        }

        public virtual void InvokeDispatcher(Action callback)
        {
            if (_dispatcher != null && callback != null)
            {
                _dispatcher.Invoke(callback);
            }
        }

        /// <summary>
        /// Reset the progress texts, the elapsed time, the progress bar and clear the log.
        /// </summary>
        public virtual void ResetComponents()
        {
            SetProcessPercentText("0");
            SetDownloadSpeedText("0B/s");
            SetElapsedTimeText(TimeSpan.Zero);
            SetLogText(string.Empty);
            SetSizeProgressText("0B/0B");
            SetProgressBar(0);
        }
        
        /// <summary>
        /// Start the elapsed time timer.
        /// </summary>
        /// <param name="updateDownloadSpeed"></param>
        public virtual void StartTimer(Action updateDownloadSpeed)
        {
            // The callback must not be null; it is invoked on every tick.
            Elapsed = 0;
            // The timer callback runs on a thread-pool thread, so label updates go through the
            // dispatcher. A due time of zero makes the first tick fire at once, so the display
            // reads 00:01 straight away.
            Timer = new Timer(state =>
            {
                Elapsed += 1;

                if (_dispatcher != null)
                {
                    _dispatcher.Invoke(() =>
                    {
                        // Elapsed is read when the dispatched action runs, which may be later than
                        // the tick that queued it.
                        SetElapsedTimeText(TimeSpan.FromSeconds(Elapsed));
                        updateDownloadSpeed.Invoke();
                    });
                }
            }, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Stop the elapsed time timer.
        /// </summary>
        public virtual void StopTimer()
        {
            // This stops new ticks, but actions already queued on the dispatcher can still run
            // afterwards.
            Timer?.Dispose();
        }

        /// <summary>
        /// Set the elapsed time text.
        /// </summary>
        /// <param name="ts"></param>
        public void SetElapsedTimeText(TimeSpan ts)
        {
            // Hours are dropped: 3725 seconds (1h 02m 05s) shows as "02:05".
            if(_elapsedTime != null)
                _elapsedTime.text = $"{ts.Minutes:00}:{ts.Seconds:00}";
        }

        /// <summary>
        /// Set the progress percent text.
        /// </summary>
        /// <param name="percent"></param>
        public void SetProcessPercentText(string percent)
        {
            // Callers pass the bare number and the sign is added here, so "42" becomes "42%".
            if(_progressPercentage != null)
                _progressPercentage.text = $"{percent}%";
        }

        /// <summary>
        /// Set the download speed text.
        /// </summary>
        /// <param name="speedText"></param>
        public void SetDownloadSpeedText(string speedText)
        {
            if(_downloadSpeed != null)
                _downloadSpeed.text = speedText;
        }

        /// <summary>
        /// Set the size progress text.
        /// </summary>
        /// <param name="progress"></param>
        public void SetSizeProgressText(string progress)
        {
            if(_sizeProgress != null)
                _sizeProgress.text = progress;
        }

        /// <summary>
        /// Set the progress bar progression value.
        /// </summary>
        /// <param name="progress"></param>
        public void SetProgressBar(float progress)
        {
            if(_progressBar != null)
                _progressBar.Progress = progress;
        }

        /// <summary>
        /// Set the version text.
        /// </summary>
        /// <param name="version"></param>
        public void SetVersionText(string version)
        {
            if(_softwareVersion != null)
                _softwareVersion.text = version;
        }

        /// <summary>
        /// Set the log text.
        /// </summary>
        /// <param name="logStr"></param>
        public virtual void SetLogText(string logStr)
        {
            if(_logs != null)
                _logs.text = logStr;
        }
    }
}
