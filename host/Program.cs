// The start: a short host that does the engine's part. It builds the objects that the boot scene
// and the two scenes would hold, sets their serialized fields while they are inactive, activates
// them, registers each scene under its Addressables key, and runs the frame loop until the program
// quits. With no renderer, ScreenPrinter prints what the screen shows when it changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MHLab.Patch.Launcher.Scripts;
using MHLab.Patch.Launcher.Scripts.UI;
using RalreRo.Scripts.Common.CommonComponents;
using RalreRo.Scripts.Common.CustomLauncher.LorvoroUpdater;
using RalreRo.Scripts.Common.UI;
using RalreRo.Scripts.Core;
using RalreRo.Scripts.Core.SceneManager;
using RalreRo.Scripts.Core.SceneManager.Base;
using RalreRo.Scripts.Scene.PreRalreRo;
using RalreRo.Scripts.Scene.RalreRo;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace RalreRo.Host
{
    public static class LauncherHost
    {
        public const string PreLauncherScene = "Assets/AssetBundles/local/scenes/00_PreRalreRoScene.unity";
        public const string LauncherScene = "Assets/AssetBundles/local/scenes/01_RalreRoScene.unity";

        /// <summary>What the screen shows, by label; a null value is not on screen.</summary>
        public static readonly Dictionary<string, Func<string>> Screen = new Dictionary<string, Func<string>>();

        public static int Main(string[] args)
        {
            EngineLoop.Run(args.Length > 0 ? (Action)(() => BuildLorvoroLauncherScene()) : () => Boot());
            return 0;
        }

        /// <summary>The boot scene: managers, then AppMainManager, whose creation starts the app.</summary>
        public static AppMainManager Boot()
        {
            Screen.Clear();
            ScreenPrinter.OnFrame = null;
            var objects = new List<GameObject>();
            var sceneManager = New<AppSceneManager>(objects, "AppSceneManager");
            Set(sceneManager, "_unitySceneController", sceneManager.gameObject.AddComponent<UnitySceneController>());
            var mainUi = New<MainUIManager>(objects, "MainUIManager");
            var blackCover = New<Image>(objects, "BlackCover").gameObject;
            Set(mainUi, "_blackCover", blackCover);
            New<AppAssetManager>(objects, "AppAssetManager");
            New<SetTargetFrameRate>(objects, "SetTargetFrameRate");
            New<ScreenPrinter>(objects, "ScreenPrinter");
            Watch("black cover", blackCover);
            Activate(objects);

            Addressables.RegisterScene(PreLauncherScene, () => BuildScene<PreRalreRoSceneController, RalreRoUpdater>("pre-launcher"));
            Addressables.RegisterScene(LauncherScene, () => BuildScene<LorvoroLauncherSceneController, PritevanGameUpdater>("launcher"));
            return new GameObject("AppMainManager").AddComponent<AppMainManager>();
        }

        /// <summary>A scene's objects: the view, its controller, the updater and its progress UI.</summary>
        public static GameObject[] BuildScene<TController, TUpdater>(string label)
            where TController : BaseSceneController where TUpdater : LorvoroUpdaterBase
        {
            var objects = new List<GameObject>();
            var view = BuildView(objects, label, out var startButton, out var upgradePanel);
            var data = New<LauncherDataBase>(objects, label + " launcher data");
            var texts = new[] { "_downloadSpeed", "_progressPercentage", "_logs", "_elapsedTime", "_sizeProgress", "_softwareVersion" };
            foreach (var field in texts) Set(data, field, Text(objects, label + " " + field.TrimStart('_')));
            Set(data, "_dispatcher", New<Dispatcher>(objects, label + " dispatcher"));
            Set(data, "_progressBar", New<ProgressBar>(objects, label + " progress bar"));
            var updater = New<TUpdater>(objects, label + " updater");
            Set(updater, "_launcherDataBase", data);
            var controller = New<TController>(objects, label + " controller");
            Set(controller, "_view", view);
            Set(controller, "_updater", updater);
            WaitForClick(startButton);
            Activate(objects);
            return objects.ToArray();
        }

        /// <summary>The LorvoroLauncher mode: the same update through the patch library's LauncherBase.</summary>
        public static LorvoroLauncher BuildLorvoroLauncherScene()
        {
            Screen.Clear();
            ScreenPrinter.OnFrame = null;
            const string label = "lorvoro";
            var objects = new List<GameObject>();
            New<SetTargetFrameRate>(objects, "SetTargetFrameRate");
            New<ScreenPrinter>(objects, "ScreenPrinter");
            var startButton = BuildStartButton(objects, label, out var upgradePanel);
            var data = New<LauncherData>(objects, label + " launcher data");
            data.ProgressPercentage = Text(objects, label + " progressPercentage");
            data.DownloadSpeed = Text(objects, label + " downloadSpeed");
            data.ElapsedTime = Text(objects, label + " elapsedTime");
            data.Logs = Text(objects, label + " logs");
            data.Dispatcher = New<Dispatcher>(objects, label + " dispatcher");
            data.ProgressBar = New<ProgressBar>(objects, label + " progress bar");
            var launcher = New<LorvoroLauncher>(objects, label);
            launcher.Data = data;
            Set(launcher, "_startGameBtn", startButton);
            Set(launcher, "_updateInfoObj", upgradePanel);
            WaitForClick(startButton);
            Activate(objects);
            return launcher;
        }

        static LorvoroLauncherSceneView BuildView(List<GameObject> objects, string label, out Button startButton, out GameObject upgradePanel)
        {
            var view = New<LorvoroLauncherSceneView>(objects, label + " view");
            var logo = New<RawImage>(objects, label + " logo");
            var background = New<RawImage>(objects, label + " background");
            var cover = New<Image>(objects, label + " cover");
            startButton = BuildStartButton(objects, label, out upgradePanel);
            Set(view, "_logo", logo);
            Set(view, "_bg", background);
            Set(view, "_coverImg", cover);
            Set(view, "_launcherVersionTxt", Text(objects, label + " version"));
            Set(view, "_startGameButton", startButton);
            Set(view, "_upgradeInformationGo", upgradePanel);
            Watch(label + " cover", cover.gameObject);
            Screen[label + " logo"] = () => Image(logo);
            Screen[label + " background"] = () => Image(background);
            return view;
        }

        static Button BuildStartButton(List<GameObject> objects, string label, out GameObject upgradePanel)
        {
            var startButton = New<Button>(objects, label + " Start button");
            startButton.gameObject.AddComponent<DisableOnAwake>();
            upgradePanel = New<Image>(objects, label + " upgrade panel").gameObject;
            Watch(label + " upgrade panel", upgradePanel);
            Watch(label + " Start button", startButton.gameObject);
            return startButton;
        }

        /// <summary>The player's click: Enter once the Start button shows.</summary>
        static void WaitForClick(Button startButton)
        {
            var main = SynchronizationContext.Current;
            var waiting = false;
            ScreenPrinter.OnFrame += () =>
            {
                if (waiting || !startButton || !startButton.gameObject.activeSelf) return;
                waiting = true;
                Console.WriteLine("Press Enter to start the game.");
                Task.Run(() =>
                {
                    Console.ReadLine();
                    main.Post(_ => startButton.onClick.Invoke(), null);
                });
            };
        }

        static string Image(RawImage image) =>
            !image ? null : image.texture is Texture2D texture ? $"loaded ({texture.bytes.Length} bytes)" : "blank";

        static void Watch(string label, GameObject go) => Screen[label] = () => !go ? null : go.activeSelf ? "shown" : "hidden";

        static TMP_Text Text(List<GameObject> objects, string label)
        {
            var text = New<TMP_Text>(objects, label);
            Screen[label] = () => text ? text.text : null;
            return text;
        }

        static T New<T>(List<GameObject> objects, string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            objects.Add(go);
            return go.AddComponent<T>();
        }

        static void Activate(List<GameObject> objects)
        {
            foreach (var go in objects) go.SetActive(true);
        }

        /// <summary>Sets a serialized field, as a scene file would.</summary>
        public static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }

    /// <summary>Prints each screen value that changed since the last frame.</summary>
    public class ScreenPrinter : MonoBehaviour
    {
        public static Action OnFrame;
        private readonly Dictionary<string, string> _shown = new Dictionary<string, string>();

        private void Update()
        {
            foreach (var item in LauncherHost.Screen.ToList())
            {
                var value = item.Value();
                if (value == null || (_shown.TryGetValue(item.Key, out var shown) && shown == value)) continue;
                _shown[item.Key] = value;
                Console.WriteLine($"[screen] {item.Key}: {value}");
            }
            OnFrame?.Invoke();
        }
    }
}
