/*
 * Customizes the base launcher flow of the patching library: Initialize points the updating
 * context at the configured remote URL, applies settings overrides, registers a repair step and
 * then an update step, and restarts the process whenever a performed step leaves the context
 * dirty. The remaining overrides report progress and outcome to the UI and log. A completed run,
 * or a failed one when LaunchAnywayOnError is set, only sets _canStartGame, which through the
 * subscription in SetupUx hides the update info and shows the start button. The game executable is
 * launched only when that button is clicked, after which the launcher quits.
 */
using System;
using System.IO;
using MHLab.Patch.Core;
using MHLab.Patch.Core.Client;
using MHLab.Patch.Core.Client.IO;
using MHLab.Patch.Core.IO;
using MHLab.Patch.Launcher.Scripts;
using MHLab.Patch.Launcher.Scripts.Utilities;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using RalreRo.Scripts.Common;
using RalreRo.Scripts.Common.CustomLauncher;
using Debug = UnityEngine.Debug;

namespace RalreRo.Scripts.Scene.RalreRo
{
    public class LorvoroLauncher : LauncherBase
    {
        /// <summary>
        /// Reactive flag watched by SetupUx; becoming true reveals the start button, while setting
        /// it false changes nothing on screen.
        /// </summary>
        private readonly BoolReactiveProperty _canStartGame = new BoolReactiveProperty();

        [SerializeField] private Button _startGameBtn;
        [SerializeField] private GameObject _updateInfoObj;

        private Repairer _repairer;
        private Updater _updater;
        /// <summary>
        /// Set by the first StartGame call; later calls still set _canStartGame but return early.
        /// </summary>
        private bool _alreadyTriggeredGameStart;

        protected override string UpdateProcessName { get; }

        protected override void OverrideSettings(ILauncherSettings settings)
        {
            try
            {
                // Root is the parent of Application.dataPath, that is, the folder containing the
                // data directory, passed through FilesManager.SanitizePath.
                settings.RootPath = FilesManager.SanitizePath(Directory.GetParent(Application.dataPath).FullName);
            }
            catch (Exception e)
            {
                // The error is written to the console and rethrown, so the override still fails
                // for the caller.
                Console.WriteLine(e);
                throw;
            }
        }

        private void SetupUx()
        {
            _canStartGame.Subscribe(x =>
            {
                if (x)
                {
                    _updateInfoObj.SetActive(false);
                    _startGameBtn.gameObject.SetActive(true);
                }
            }).AddTo(this);

            _startGameBtn.OnClickAsObservable().Subscribe(x => { OnClickStartGame(); }).AddTo(this);
        }

        protected override void Initialize(UpdatingContext context)
        {
            context.LocalizedMessages = new PritevanUpdaterMessages();
            var conf = LauncherDataConfig.GetConfig();

            // With no patch location the base URL is used as is; otherwise the two are joined and
            // backslashes from Path.Combine become '/'.
            var remoteUrl = string.IsNullOrEmpty(conf.GamePatchRemoteLocation) ? conf.BaseUrl : Path.Combine(conf.BaseUrl,conf.GamePatchRemoteLocation).Replace('\\', '/');
            
            context.Settings.RemoteUrl = remoteUrl;
            
            // Production turns DebugMode off before the override runs.
            if (conf.CustomConfigEnv == LauncherDataConfig.ConfigEnvironment.PRD)
            {
                context.Settings.DebugMode = false;
            }

            Data.LauncherExecutableName = conf.LauncherExeName;
            Data.GameExecutableName = conf.GameExeName;

            SetupUx();

            context.OverrideSettings<SettingsOverride>((originalSettings, settingsOverride) =>
            {
                originalSettings.DebugMode = settingsOverride.DebugMode;
                originalSettings.PatcherUpdaterSafeMode = settingsOverride.PatcherUpdaterSafeMode;

                // Reapplied after DebugMode is copied from settingsOverride, so production keeps
                // DebugMode false whatever the override holds.
                if (conf.CustomConfigEnv == LauncherDataConfig.ConfigEnvironment.PRD)
                {
                    context.Settings.DebugMode = false;
                }
            });

            context.Logger.Info("This is my custom log " + context.Settings.GetRemoteBuildsIndexUrl());

            context.Downloader.DownloadComplete += (sender, args) => { };

            NetworkChecker = new NetworkChecker();

            _repairer = new Repairer(context);
            _updater = new Updater(context);

            // Registration order puts the repair step before the update step.
            context.RegisterUpdateStep(_repairer);
            context.RegisterUpdateStep(_updater);

            context.Runner.PerformedStep += (sender, updater) =>
            {
                // After each performed step, a dirty context means files were replaced and the
                // process has to restart.
                if (context.IsDirty(out var dirtyFiles, out var dirtyData))
                {
                    var filesInfo = "";
                    foreach (var file in dirtyFiles)
                    {
                        filesInfo += file + ", ";
                    }

                    // Drops the trailing ", " left by the loop, e.g. files a and b give "a, b, "
                    // and then "a, b".
                    filesInfo = filesInfo.Substring(0, filesInfo.Length - 2);

                    context.Logger.Debug("Context is set to dirty: updater restart required. The files " + filesInfo +
                                         " have been replaced.");

                    // If the first dirty entry is a safe-mode definition its executable is
                    // started; otherwise UpdateRestartNeeded falls back to the launcher
                    // executable.
                    if (dirtyData.Count > 0 && dirtyData[0] is UpdaterSafeModeDefinition definition)
                    {
                        UpdateRestartNeeded(definition.ExecutableToRun);
                    }
                    else
                    {
                        UpdateRestartNeeded();
                    }
                }
            };
        }

        protected override void UpdateStarted()
        {
            // UpdateDownloadSpeed is handed to the timer as its callback.
            Data.StartTimer(UpdateDownloadSpeed);
            Context.Logger.Info(Context.CurrentVersion.ToString());
        }

        protected override void UpdateDownloadSpeed()
        {
            Context.Downloader.DownloadSpeedMeter.Tick();
            // The label shows the formatted speed only while it is above zero; a zero reading
            // clears it.
            Data.DownloadSpeed.text = Context.Downloader.DownloadSpeedMeter.DownloadSpeed > 0
                ? Context.Downloader.DownloadSpeedMeter.FormattedDownloadSpeed
                : string.Empty;
        }

        protected override void UpdateCompleted()
        {
            Data.Log(Context.LocalizedMessages.UpdateProcessCompleted);
            Context.Logger.Info($"===> [{UpdateProcessName}] process COMPLETED! <===");

            // Progress widgets and the delayed StartGame are posted through Data.Dispatcher rather
            // than set directly here.
            Data.Dispatcher.Invoke(() =>
            {
                Data.ProgressBar.Progress = 1;
                Data.ProgressPercentage.text = "100%";
            });
            
            // Both the game and the launcher executables get execute privileges before StartGame
            // is scheduled.
            EnsureExecutePrivileges(PathsManager.Combine(Context.Settings.GetGamePath(), Data.GameExecutableName));
            EnsureExecutePrivileges(PathsManager.Combine(Context.Settings.RootPath, Data.LauncherExecutableName));

            Data.Dispatcher.Invoke(() =>
            {
                // MonoBehaviour.Invoke calls StartGame 1.5 seconds later; it only reveals the
                // start button.
                Invoke(nameof(StartGame), 1.5f);
            });
        }

        protected override void UpdateFailed(Exception e)
        {
            Data.Log(Context.LocalizedMessages.UpdateProcessFailed);
            Context.Logger.Error(e, $"===> [{UpdateProcessName}] process FAILED! <=== - " + e.Message + " - " + e.StackTrace);

            // Only with LaunchAnywayOnError set does a failure still reveal the start button.
            if (Data.LaunchAnywayOnError)
            {
                Data.Dispatcher.Invoke(StartGame);
            }
        }

        protected override void UpdateRestartNeeded(string executableName = "")
        {
            Data.Log(Context.LocalizedMessages.UpdateRestartNeeded);
            Context.Logger.Info($"===> [{UpdateProcessName}] process INCOMPLETE: restart is needed! <===");

            // Uses the given executable under RootPath, or the launcher when the name is empty or
            // whitespace, e.g. UpdateRestartNeeded() starts RootPath combined with
            // LauncherExecutableName.
            var path = PathsManager.Combine(Context.Settings.RootPath,
                !string.IsNullOrWhiteSpace(executableName) ? executableName : Data.LauncherExecutableName);
            
            try
            {
                ApplicationStarter.StartApplication(path, "");
                // The quit is dispatched only after StartApplication returns without throwing.
                Data.Dispatcher.Invoke(Application.Quit);
            }
            catch (Exception exc)
            {
                // A process that cannot be started is handled as a failed update, which may still
                // reveal the start button.
                Context.Logger.Error(null, $"Unable to start the Launcher at {path}.");
                UpdateFailed(exc);
            }
        }
        
        /// <summary>
        /// The base start hook only reveals the start button; the executable runs from
        /// OnClickStartGame.
        /// </summary>
        protected override void StartApp()
        {
            StartGame();
        }

        private void StartGame()
        {
            _canStartGame.Value = true;

            if (_alreadyTriggeredGameStart)
            {
                return;
            }

            _alreadyTriggeredGameStart = true;
        }

        private void OnClickStartGame()
        {
            // Passes one argument in parameter=value form, e.g. parameter p and value v give
            // "p=v".
            ApplicationStarter.StartApplication(
                PathsManager.Combine(Context.Settings.GetGamePath(), Data.GameExecutableName),
                Context.Settings.LaunchArgumentParameter+"="+Context.Settings.LaunchArgumentValue);
            Application.Quit();
        }

        private void OnDisable()
        {
            // OnDisable also runs when the object is destroyed, so leaving the scene cancels any
            // running download.
            Context.Downloader.Cancel();
            Debug.Log("Download canceled");
        }
    }
}
