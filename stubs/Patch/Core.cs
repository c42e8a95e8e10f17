// Stand-in for the patch library's core (MHLab.Patch.Core.*), written from the launcher's calls.
// An index on the server lists files (path, size, hash); a step downloads those that are missing
// or differ locally, reports progress in bytes, and marks the context dirty when it replaced files
// outside the game folder (the launcher's own).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using MHLab.Patch.Core.Client.IO;
using MHLab.Patch.Core.Client.Localization;
using MHLab.Patch.Core.Client.Progresses;
using MHLab.Patch.Core.IO;
using MHLab.Patch.Core.Utilities;
using Newtonsoft.Json;

namespace MHLab.Patch.Core
{
    public class UpdaterSafeModeDefinition
    {
        public string ExecutableToRun;
    }

    /// <summary>Read from &lt;RemoteUrl&gt;/settings_override.json.</summary>
    public class SettingsOverride
    {
        public bool DebugMode;
        public UpdaterSafeModeDefinition PatcherUpdaterSafeMode;
    }
}

namespace MHLab.Patch.Core.Client.Progresses
{
    public class UpdateProgress
    {
        public long CurrentSteps;
        public long TotalSteps;
        public string StepMessage;
    }
}

namespace MHLab.Patch.Core.Client.Localization
{
    public interface IUpdaterLocalizedMessages
    {
        string UpdateCheckedFile { get; }
        string UpdateUnchangedFile { get; }
        string UpdateDownloadingFile { get; }
        string UpdateRepairedFile { get; }
        string UpdateProcessedNewFile { get; }
        string UpdateProcessedUpdatedFile { get; }
        string UpdateProcessCompleted { get; }
        string UpdateProcessFailed { get; }
        string UpdateRestartNeeded { get; }
    }
}

namespace MHLab.Patch.Core.Utilities
{
    public static class FormatUtility
    {
        static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>Decimal units (1 KB = 1000 B): 1500 -> "1.50KB".</summary>
        public static string FormatSizeDecimal(long bytes, int decimals)
        {
            var unit = 0;
            double value = bytes;
            for (; value >= 1000 && unit < Units.Length - 1; unit++) value /= 1000;
            return (unit == 0 ? bytes.ToString() : value.ToString("F" + decimals, CultureInfo.InvariantCulture)) + Units[unit];
        }
    }
}

namespace MHLab.Patch.Core.IO
{
    public static class PathsManager
    {
        public static string Combine(params string[] paths) => Path.Combine(paths);
    }
}

namespace MHLab.Patch.Core.Client.IO
{
    public static class FilesManager
    {
        public static string SanitizePath(string path) => path.Replace('\\', '/').TrimEnd('/');

        public static bool IsSame(string path, long size, string hash)
        {
            if (!File.Exists(path) || new FileInfo(path).Length != size) return false;
            using (var stream = File.OpenRead(path))
                return string.Equals(Convert.ToHexString(SHA256.HashData(stream)), hash, StringComparison.OrdinalIgnoreCase);
        }

        public static void EnsureExecutePrivileges(string path)
        {
            if (OperatingSystem.IsWindows() || !File.Exists(path)) return;
            File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
        }
    }

    public class DownloadSpeedMeter
    {
        long _bytes;
        DateTime _lastTick = DateTime.UtcNow;

        public long DownloadSpeed { get; private set; }
        public string FormattedDownloadSpeed => FormatUtility.FormatSizeDecimal(DownloadSpeed, 2) + "/s";

        internal void Add(long bytes) => Interlocked.Add(ref _bytes, bytes);

        public void Tick()
        {
            var now = DateTime.UtcNow;
            var seconds = (now - _lastTick).TotalSeconds;
            _lastTick = now;
            var bytes = Interlocked.Exchange(ref _bytes, 0);
            DownloadSpeed = seconds > 0 ? (long)(bytes / seconds) : 0;
        }
    }

    public class FileDownloader
    {
        static readonly HttpClient Http = new HttpClient();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public DownloadSpeedMeter DownloadSpeedMeter { get; } = new DownloadSpeedMeter();
        public event EventHandler DownloadComplete;

        public void Cancel() => _cancel.Cancel();

        public string DownloadString(string url) => Http.GetStringAsync(url, _cancel.Token).GetAwaiter().GetResult();

        public void DownloadFile(string url, string path, Action<long> progress)
        {
            using (var response = Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, _cancel.Token).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var input = response.Content.ReadAsStream(_cancel.Token))
                using (var output = File.Create(path))
                {
                    var buffer = new byte[81920];
                    long received = 0;
                    int read;
                    while ((read = input.ReadAsync(buffer, _cancel.Token).AsTask().GetAwaiter().GetResult()) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        DownloadSpeedMeter.Add(read);
                        progress(received);
                    }
                }
            }
            DownloadComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace MHLab.Patch.Core.Client
{
    public interface ILauncherSettings
    {
        string RootPath { get; set; }
        string RemoteUrl { get; set; }
        bool DebugMode { get; set; }
        UpdaterSafeModeDefinition PatcherUpdaterSafeMode { get; set; }
        string LaunchArgumentParameter { get; set; }
        string LaunchArgumentValue { get; set; }
        string GetGamePath();
        string GetRemoteBuildsIndexUrl();
    }

    public class LauncherSettings : ILauncherSettings
    {
        public string RootPath { get; set; }
        public string RemoteUrl { get; set; }
        public bool DebugMode { get; set; } = true;
        public UpdaterSafeModeDefinition PatcherUpdaterSafeMode { get; set; }
        public string LaunchArgumentParameter { get; set; } = "launcher";
        public string LaunchArgumentValue { get; set; } = "true";
        public string GetGamePath() => PathsManager.Combine(RootPath, "Game");
        public string GetRemoteBuildsIndexUrl() => RemoteUrl.TrimEnd('/') + "/Builds/index.json";
    }

    public class Logger
    {
        readonly ILauncherSettings _settings;
        public Logger(ILauncherSettings settings) => _settings = settings;
        public void Info(string message) => UnityEngine.Debug.Log("[Patch] " + message);
        public void Error(Exception exception, string message) => UnityEngine.Debug.LogError("[Patch] " + message);

        public void Debug(string message)
        {
            if (_settings.DebugMode) Info(message);
        }
    }

    public interface IUpdater
    {
        void Update();
    }

    public class UpdateRunner
    {
        internal readonly List<IUpdater> Steps = new List<IUpdater>();
        public event EventHandler<IUpdater> PerformedStep;

        /// <summary>Stops after a step that left the context dirty.</summary>
        internal void Run(UpdatingContext context)
        {
            foreach (var step in Steps)
            {
                step.Update();
                PerformedStep?.Invoke(context, step);
                if (context.IsDirty(out _, out _)) return;
            }
        }
    }

    public class UpdatingContext
    {
        readonly List<string> _dirtyFiles = new List<string>();
        readonly List<object> _dirtyData = new List<object>();
        Action _overrideSettings;

        public UpdatingContext(ILauncherSettings settings)
        {
            Settings = settings;
            Logger = new Logger(settings);
        }

        public ILauncherSettings Settings { get; }
        public Logger Logger { get; }
        public FileDownloader Downloader { get; } = new FileDownloader();
        public IUpdaterLocalizedMessages LocalizedMessages { get; set; }
        public UpdateRunner Runner { get; } = new UpdateRunner();
        public event Action<UpdateProgress> ProgressChanged;

        internal string VersionPath => PathsManager.Combine(Settings.GetGamePath(), "version");
        public string CurrentVersion => File.Exists(VersionPath) ? File.ReadAllText(VersionPath) : "none";

        public void RegisterUpdateStep(IUpdater step) => Runner.Steps.Add(step);

        /// <summary>Applied, when the server has one, before the steps run.</summary>
        public void OverrideSettings<T>(Action<ILauncherSettings, T> apply)
        {
            _overrideSettings = () =>
            {
                string json;
                try
                {
                    json = Downloader.DownloadString(Settings.RemoteUrl.TrimEnd('/') + "/settings_override.json");
                }
                catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
                {
                    return;
                }
                apply(Settings, JsonConvert.DeserializeObject<T>(json));
            };
        }

        public void Update()
        {
            _overrideSettings?.Invoke();
            Runner.Run(this);
        }

        public bool IsDirty(out List<string> files, out List<object> data)
        {
            files = _dirtyFiles;
            data = _dirtyData;
            return _dirtyFiles.Count > 0;
        }

        internal void ReportProgress(long current, long total, string message) =>
            ProgressChanged?.Invoke(new UpdateProgress { CurrentSteps = current, TotalSteps = total, StepMessage = message });

        internal void FileReplaced(string path)
        {
            var game = Path.GetFullPath(Settings.GetGamePath()) + Path.DirectorySeparatorChar;
            if (Path.GetFullPath(path).StartsWith(game)) return;
            if (_dirtyFiles.Count == 0 && Settings.PatcherUpdaterSafeMode != null) _dirtyData.Add(Settings.PatcherUpdaterSafeMode);
            _dirtyFiles.Add(path);
        }
    }

    public class RemoteIndex
    {
        public string Version;
        public List<RemoteFile> Files = new List<RemoteFile>();
    }

    public class RemoteFile
    {
        public string Path;
        public long Size;
        public string Hash;
    }

    public abstract class FilesUpdater : IUpdater
    {
        protected readonly UpdatingContext Context;
        readonly string _remoteFolder;

        protected FilesUpdater(UpdatingContext context, string remoteFolder)
        {
            Context = context;
            _remoteFolder = remoteFolder;
        }

        protected abstract string LocalRoot { get; }
        protected abstract string CheckedMessage { get; }
        protected abstract string ProcessedMessage(bool isNew);
        protected virtual void Completed(RemoteIndex index) { }

        public void Update()
        {
            var remote = Context.Settings.RemoteUrl.TrimEnd('/') + "/" + _remoteFolder + "/";
            var index = JsonConvert.DeserializeObject<RemoteIndex>(Context.Downloader.DownloadString(remote + "index.json"));
            long total = index.Files.Sum(f => f.Size), done = 0;
            foreach (var file in index.Files)
            {
                var local = PathsManager.Combine(LocalRoot, file.Path);
                if (FilesManager.IsSame(local, file.Size, file.Hash))
                {
                    done += file.Size;
                    Context.ReportProgress(done, total, string.Format(CheckedMessage, file.Path));
                    continue;
                }

                var isNew = !File.Exists(local);
                var downloading = string.Format(Context.LocalizedMessages.UpdateDownloadingFile, file.Path);
                var start = done;
                Context.Downloader.DownloadFile(remote + file.Path, local, received => Context.ReportProgress(start + received, total, downloading));
                done = start + file.Size;
                Context.FileReplaced(local);
                Context.ReportProgress(done, total, string.Format(ProcessedMessage(isNew), file.Path));
            }
            Completed(index);
        }
    }

    /// <summary>Repairs the launcher's own files under the root path from &lt;RemoteUrl&gt;/Updater.</summary>
    public class Repairer : FilesUpdater
    {
        public Repairer(UpdatingContext context) : base(context, "Updater") { }
        protected override string LocalRoot => Context.Settings.RootPath;
        protected override string CheckedMessage => Context.LocalizedMessages.UpdateCheckedFile;
        protected override string ProcessedMessage(bool isNew) => Context.LocalizedMessages.UpdateRepairedFile;
    }

    /// <summary>Brings the game folder up to the build that &lt;RemoteUrl&gt;/Builds/index.json lists.</summary>
    public class Updater : FilesUpdater
    {
        public Updater(UpdatingContext context) : base(context, "Builds") { }
        protected override string LocalRoot => Context.Settings.GetGamePath();
        protected override string CheckedMessage => Context.LocalizedMessages.UpdateUnchangedFile;

        protected override string ProcessedMessage(bool isNew) =>
            isNew ? Context.LocalizedMessages.UpdateProcessedNewFile : Context.LocalizedMessages.UpdateProcessedUpdatedFile;

        protected override void Completed(RemoteIndex index)
        {
            Directory.CreateDirectory(Context.Settings.GetGamePath());
            File.WriteAllText(Context.VersionPath, index.Version);
        }
    }
}
