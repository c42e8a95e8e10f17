using System;
using MHLab.Patch.Core.Client;
using MHLab.Patch.Core.IO;
using UniRx;

namespace RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater
{
    /// <summary>
    /// The launcher scene's updater: brings the game up to date and starts it.
    /// </summary>
    public class PritevanGameUpdater : LorvoroUpdaterBase
    {
        private readonly Subject<Unit> _onUpdateComplete = new Subject<Unit>();
        private readonly Subject<Unit> _onUpdateFailed = new Subject<Unit>();

        public IObservable<Unit> OnUpdateCompleteAsObservable => _onUpdateComplete;
        public IObservable<Unit> OnUpdateFailedAsObservable => _onUpdateFailed;

        protected override IUpdater CreateUpdateStep(UpdatingContext context)
        {
            return new Updater(context);
        }

        protected override void UpdateCompleted()
        {
            LauncherDataBase.Log(Context.LocalizedMessages.UpdateProcessCompleted);
            LauncherDataBase.SetVersionText(Context.CurrentVersion);
            _onUpdateComplete.OnNext(Unit.Default);
        }

        protected override void UpdateFailed(Exception e)
        {
            base.UpdateFailed(e);
            _onUpdateFailed.OnNext(Unit.Default);
        }

        /// <summary>
        /// The game receives one argument of the form "parameter=value" built from the settings,
        /// and the launcher quits right after starting it, as LorvoroLauncher does.
        /// </summary>
        public void StartGame()
        {
            var settings = Context.Settings;
            StartApplicationAndQuit(PathsManager.Combine(settings.GetGamePath(), LauncherDataBase.GameExecutableName),
                settings.LaunchArgumentParameter + "=" + settings.LaunchArgumentValue);
        }
    }
}
