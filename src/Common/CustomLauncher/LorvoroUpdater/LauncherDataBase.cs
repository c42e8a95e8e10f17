namespace RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater
{
    /// <summary>
    /// The scene's progress UI, with the names that the scene controller fills in before
    /// InitializeLauncher reads them.
    /// </summary>
    public class LauncherDataBase : RalreRoUiCommon
    {
        public string RemoteUrl { get; set; }
        public string LauncherExecutableName { get; set; }
        public string GameExecutableName { get; set; }
    }
}
