/*
 * Exercises the launcher end to end through LauncherFixture. Each test boots the host or builds
 * one scene on the engine loop, lets it talk to the fixture's local server, then checks the screen
 * labels, the console output or what the recorder script reports. BootAndSceneTests covers
 * start-up, scene switching and the remote-config cache; UpdaterTests covers the pre-launcher
 * updater and the game update; ComponentTests covers the progress display and the start button on
 * their own. Labels read through Shown carry the scene name the host was given as a prefix, such
 * as launcher, lorvoro or t.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cysharp.Threading.Tasks;
using MHLab.Patch.Core.Client;
using MHLab.Patch.Core.Client.Progresses;
using MHLab.Patch.Launcher.Scripts;
using RalreRo.Host;
using RalreRo.Scripts.Common;
using RalreRo.Scripts.Common.Configs;
using RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater;
using RalreRo.Scripts.Core;
using RalreRo.Scripts.Core.SceneManager;
using RalreRo.Scripts.Core.SceneManager.Base;
using RalreRo.Scripts.Scene.PreRalreRo;
using RalreRo.Scripts.Scene.RalreRo;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace RalreRo.Tests
{
    public class BootAndSceneTests
    {
        [Fact]
        public void Boot_InitializesAssetsAndOpensThePreLauncherScene()
        {
            using var f = new LauncherFixture();
            AppMainManager main = null;
            // Reset first because the setting is static, so the 60 checked below can only come
            // from boot.
            Application.targetFrameRate = -1;
            // The boot action runs in the first frame before until is checked, so main is already
            // set when main.IsInited is read.
            Assert.True(f.Run(() => main = LauncherHost.Boot(), () => main.IsInited));
            Assert.Contains("[screen] pre-launcher cover", f.Output.ToString());
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
        }

        /// <summary>
        /// Acts as a scene's controller: it logs each create and destroy into a static list, and on
        /// create also records whether the black cover is shown at that moment.
        /// </summary>
        class RecordingController : BaseSceneController
        {
            public static readonly List<string> Calls = new List<string>();
            public override UniTask OnCreateScene() => Record("create, black cover " + LauncherHost.Screen["black cover"]());
            public override UniTask OnDestroyScene() => Record("destroy");
            static UniTask Record(string call) { Calls.Add(call); return UniTask.CompletedTask; }
        }

        [Fact]
        public void SceneSwitching_UnloadsTheOldSceneAndSkipsTheShownSceneUnlessForced()
        {
            using var f = new LauncherFixture();
            File.Delete(Path.Combine(f.Served, "Patch/Updater/index.json")); // the pre-launcher scene stays
            AppMainManager main = null;
            f.Run(() => main = LauncherHost.Boot(), () => main.IsInited);
            var preLauncher = Object.FindObjectOfType<PreRalreRoSceneController>();
            // The builder makes a new GameObject with a RecordingController each time scene A is
            // loaded.
            Addressables.RegisterScene("A", () => new[] { new GameObject("A").AddComponent<RecordingController>().gameObject });
            f.Run(async () =>
            {
                // Switching to A unloads the pre-launcher scene, so its controller reads as
                // destroyed.
                await AppSceneManager.instance.ProcessUnityScene(new CommonSceneContext("A"));
                Assert.False(preLauncher);
                // Asking again for the scene already shown does nothing; forcing it reloads the
                // scene, giving one destroy and then one create.
                await AppSceneManager.instance.ProcessUnityScene(new CommonSceneContext("A"));
                await AppSceneManager.instance.ProcessUnityScene(new CommonSceneContext("A"), true);
                // Going back to the top scene unloads A, giving the second destroy. Forcing the
                // top scene while it is shown replaces its controller, so the old reference reads
                // as destroyed and FindObjectOfType finds the new one afterwards.
                await AppSceneManager.instance.BackToTopScene();
                var top = Object.FindObjectOfType<PreRalreRoSceneController>();
                await AppSceneManager.instance.BackToTopScene(true);
                Assert.False(top);
            });
            var created = "create, black cover shown";
            // Trace: the first load creates, the unforced repeat adds nothing, the forced load
            // destroys then creates, and BackToTopScene destroys. Each create saw the black cover
            // shown, and the cover is hidden again once switching is done.
            Assert.Equal(new[] { created, "destroy", created, "destroy" }, RecordingController.Calls);
            Assert.True(Object.FindObjectOfType<PreRalreRoSceneController>());
            Assert.Equal("hidden", f.Shown("black cover"));
        }

        [Fact]
        public void RemoteConfig_IsCachedUntilForcedAndAMissingImageEntryLeavesTheImage()
        {
            using var f = new LauncherFixture();
            f.Run(async () =>
            {
                // The sample server's config lists two image entries.
                var first = await LorvoroLauncherUIRemoteConfig.GetLorvoroLauncherSceneConfig();
                Assert.Equal(2, first.ImageConfigs.Count);
                f.Write("Config/ui_remote_config.json", "{\"image_configs\":[{\"GameObjectPath\":\"01_RalreRo Background\",\"ImageString\":\"background.png\"}]}");
                // Overwriting the served file changes nothing unless forced, so the same cached
                // object comes back; a forced fetch then reads the new one-entry file.
                Assert.Same(first, await LorvoroLauncherUIRemoteConfig.GetLorvoroLauncherSceneConfig());
                Assert.Single((await LorvoroLauncherUIRemoteConfig.GetLorvoroLauncherSceneConfig(true)).ImageConfigs);
            });
            // The cache is static and outlives the first run, so this boot uses the one-entry
            // config: the background loads, while the logo, which has no entry, never logs as
            // loaded.
            AppMainManager main = null;
            f.Run(() => main = LauncherHost.Boot(), () => main.IsInited);
            Assert.Contains("[screen] pre-launcher background: loaded", f.Output.ToString());
            Assert.DoesNotContain("logo: loaded", f.Output.ToString());
        }
    }

    public class UpdaterTests
    {
        [Fact]
        public void PreLauncher_ShowsTheImagesRepairsNothingAndOpensTheLauncherScene()
        {
            using var f = new LauncherFixture();
            // The launcher scene's labels exist only once the pre-launcher has finished and opened
            // it, so this waits for that hand-over.
            Assert.True(f.Run(() => LauncherHost.Boot(), () => f.Shown("launcher cover") != null));
            Assert.Contains("[screen] pre-launcher background: loaded", f.Output.ToString());
            Assert.Contains("[screen] pre-launcher logo: loaded", f.Output.ToString());
        }

        [Fact]
        public void Launcher_AFailedImageDownloadStillUpdatesTheGame()
        {
            using var f = new LauncherFixture();
            // The logo request now gets a 404.
            File.Delete(Path.Combine(f.Served, "Assets/logo.png"));
            Assert.True(f.Run(() => LauncherHost.Boot(), () => f.Shown("launcher Start button") == "shown"));
            Assert.Equal("hidden", f.Shown("launcher cover"));
        }

        [Fact]
        public void PreLauncher_AReplacedLauncherFileRestartsTheLauncher()
        {
            using var f = new LauncherFixture();
            f.Publish("Updater", "Launcher", LauncherFixture.Recorder);
            // until never holds, so the run returns true only because the launcher called
            // Application.Quit within the timeout.
            Assert.True(f.Run(() => LauncherHost.Boot(), () => false));
            // The recorder replaced the launcher executable at the install root and was started
            // with no arguments, and the launcher scene was never opened.
            Assert.Equal("", f.Started(""));
            Assert.DoesNotContain("[screen] launcher cover", f.Output.ToString());
        }

        [Theory]
        [InlineData("launcher")]
        [InlineData("lorvoro")]
        public void Update_DownloadsTheGameThenTheStartButtonStartsItAndQuits(string scene)
        {
            using var f = new LauncherFixture();
            f.Publish("Builds", "Game.sh", LauncherFixture.Recorder);
            // Runs either the whole boot through the pre-launcher or the lorvoro launcher scene
            // built directly; both must end in the same state under their own label prefix.
            Action boot = scene == "lorvoro" ? () => LauncherHost.BuildLorvoroLauncherScene() : () => LauncherHost.Boot();
            Assert.True(f.Run(boot, () => f.Shown(scene + " Start button") == "shown"));
            Assert.Equal("100%", f.Shown(scene + " progressPercentage"));
            Assert.Equal("Updating process completed successfully!", f.Shown(scene + " logs"));
            Assert.Equal("hidden", f.Shown(scene + " upgrade panel"));
            // The click starts the game and quits, which is what makes this run return true.
            Assert.True(f.Run(() => Object.FindObjectOfType<Button>().onClick.Invoke(), () => false));
            // The game recorder sits in the Game folder and received the single argument
            // launcher=true.
            Assert.Equal("launcher=true", f.Started("Game"));
        }

        /// <summary>
        /// Reads LauncherBase's protected Context field through reflection to reach the settings
        /// the launcher ended up with after Awake.
        /// </summary>
        static ILauncherSettings Settings(LorvoroLauncher launcher) =>
            ((UpdatingContext)typeof(LauncherBase).GetField("Context", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(launcher)).Settings;

        [Fact]
        public void LorvoroLauncher_ProductionKeepsDebugModeOffAfterTheServersOverride()
        {
            using var f = new LauncherFixture("PRD");
            // The server's override turns DebugMode on; under PRD the launcher must turn it off
            // again after applying the override.
            f.Write("Patch/settings_override.json", "{\"DebugMode\":true}");
            LorvoroLauncher launcher = null;
            Assert.True(f.Run(() => launcher = LauncherHost.BuildLorvoroLauncherScene(), () => f.Shown("lorvoro Start button") == "shown"));
            Assert.False(Settings(launcher).DebugMode);
        }

        [Fact]
        public void LorvoroLauncher_AnEmptyPatchLocationUsesTheBaseUrl()
        {
            using var f = new LauncherFixture(patchLocation: "");
            LorvoroLauncher launcher = null;
            // until holds at once, so this runs a single frame. Boot builds the scene, whose Awake
            // creates the settings, and Start and Update run once before the loop returns.
            f.Run(() => launcher = LauncherHost.BuildLorvoroLauncherScene(), () => true);
            // With an empty patch location, the remote URL is exactly the base URL.
            Assert.Equal(LauncherDataConfig.GetConfig().BaseUrl, Settings(launcher).RemoteUrl);
        }

        [Fact]
        public void LorvoroLauncher_DisablingItCancelsTheDownload()
        {
            using var f = new LauncherFixture();
            LorvoroLauncher launcher = null;
            // One frame is enough for Start to begin the update off the main thread.
            f.Run(() => launcher = LauncherHost.BuildLorvoroLauncherScene(), () => true);
            // Destroying the awoken, active launcher runs its OnDisable, which is expected to
            // cancel the running download so the update ends as failed.
            Object.Destroy(launcher);
            Assert.True(f.Run(() => { }, () => f.Shown("lorvoro logs") == "Updating process failed!"));
        }

        [Theory]
        [InlineData(false, "hidden")]
        [InlineData(true, "shown")]
        public void LorvoroLauncher_AFailedUpdateShowsStartOnlyWhenLaunchingAnyway(bool launchAnyway, string startButton)
        {
            using var f = new LauncherFixture();
            // Without the game's index, the update fails.
            File.Delete(Path.Combine(f.Served, "Patch/Builds/index.json"));
            // The flag is set in the boot action: after the scene's Awake has run inside
            // AddComponent, but before Start begins the update later in the same frame.
            Assert.True(f.Run(() => LauncherHost.BuildLorvoroLauncherScene().Data.LaunchAnywayOnError = launchAnyway,
                () => f.Shown("lorvoro logs") == "Updating process failed!"));
            Assert.Equal(startButton, f.Shown("lorvoro Start button"));
        }
    }

    public class ComponentTests
    {
        [Fact]
        public void Progress_TruncatesPercentShowsSizesShortensLogPathsAndCountsElapsedTime()
        {
            using var f = new LauncherFixture();
            // Builds a bare scene labelled t and runs one frame to wake and start it.
            f.Run(() => LauncherHost.BuildScene<PreRalreRoSceneController, RalreRoUpdater>("t"), () => true);
            var ui = Object.FindObjectOfType<LauncherDataBase>();
            // Before any progress, both sizes read zero.
            Assert.Equal("0B/0B", f.Shown("t sizeProgress"));
            // Each call reports progress from inside the loop, then waits until the percentage
            // label shows the expected value and the log is not empty.
            void Show(long current, long total, string message, string percent) =>
                Assert.True(f.Run(() => ui.UpdateProgressChanged(new UpdateProgress { CurrentSteps = current, TotalSteps = total, StepMessage = message }),
                    () => f.Shown("t progressPercentage") == percent && f.Shown("t logs") != ""));
            // 999 of 1000 steps is 99.9%, shown truncated as 99%. The size label shows 999 bytes
            // against 1000 bytes written as 1.00KB, and a path with a middle folder gets that
            // folder replaced by ...
            Show(999, 1000, "Downloading Game_Data/Levels/level1.txt", "99%");
            Assert.Equal("999B/1.00KB", f.Shown("t sizeProgress"));
            Assert.Equal("Downloading Game_Data/.../level1.txt", f.Shown("t logs"));
            // A total of zero shows 0% rather than dividing by zero, and a two-part path is kept
            // as it is.
            Show(0, 0, "Checked Game_Data/a.txt", "0%");
            Assert.Equal("Checked Game_Data/a.txt", f.Shown("t logs"));
            // 3725 seconds is 1:02:05, and the label shows only minutes and seconds, 02:05. It is
            // checked without running a frame, so the text is expected to be set at once.
            ui.SetElapsedTimeText(TimeSpan.FromSeconds(3725));
            Assert.Equal("02:05", f.Shown("t elapsedTime"));
            // The first tick comes after one second and shows 00:01; five seconds is the limit
            // allowed for it.
            Assert.True(f.Run(() => ui.StartTimer(() => { }), () => f.Shown("t elapsedTime") == "00:01", 5));
            ui.StopTimer();
        }

        [Fact]
        public void DisableOnAwake_HidesTheStartButtonWhichStaysShownWhenActivatedLater()
        {
            using var f = new LauncherFixture();
            f.Run(() => LauncherHost.BuildScene<PreRalreRoSceneController, RalreRoUpdater>("t"), () => true);
            Assert.Equal("hidden", f.Shown("t Start button"));
            f.Run(() => Object.FindObjectOfType<LorvoroLauncherSceneView>().ShowStartGameButton(true), () => true);
            Assert.Equal("shown", f.Shown("t Start button"));
        }
    }
}
