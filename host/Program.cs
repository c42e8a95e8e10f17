// The start: does the engine's part. It builds the objects that the boot scene and the two scenes
// would hold, sets their serialized fields while they are inactive, activates them, registers each
// scene under its Addressables key, and runs the frame loop until the program quits. With no
// renderer, ScreenPrinter prints what the screen shows when it changes.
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
    /// <summary>
    /// Each scene's objects are built inactive and wired while inactive, then activated together,
    /// so any Awake that Unity runs on activation already sees its fields set.
    /// </summary>
    public static class LauncherHost
    {
        /// <summary>What the screen shows, by label; null when it is not on screen.</summary>
        public static readonly Dictionary<string, Func<string>> Screen = new Dictionary<string, Func<string>>();

        /// <summary>
        /// Any command-line argument picks the standalone LauncherBase scene. With none, the boot
        /// scene runs and the app loads its two scenes through Addressables.
        /// </summary>
        public static void Main(string[] args)
        {
            // Neither scene is built here: Run receives a delegate, and the objects exist only
            // once Run invokes it.
            EngineLoop.Run(args.Length > 0 ? () => BuildLorvoroLauncherScene() : () => Boot());
        }

        /// <summary>The boot scene; creating AppMainManager starts the app.</summary>
        public static AppMainManager Boot()
        {
            // NewScreen clears the previous labels and Enter hooks before any object of this
            // screen is made.
            var objects = NewScreen();
            var sceneManager = New<AppSceneManager>(objects, "AppSceneManager");
            // The UnitySceneController sits on the scene manager's own object, so it is activated
            // together with it.
            Set(sceneManager, "_unitySceneController", sceneManager.gameObject.AddComponent<UnitySceneController>());
            // Watch registers the cover under its name, so the printer reports it as shown or
            // hidden. The field wants the GameObject, not the Image.
            var blackCover = Watch(New<Image>(objects, "black cover")).gameObject;
            // MainUIManager shows and hides exactly this object.
            Set(New<MainUIManager>(objects, "MainUIManager"), "_blackCover", blackCover);
            // AppAssetManager is created without any field set here.
            New<AppAssetManager>(objects, "AppAssetManager");
            // Activation comes after every field is set. MainUIManager's Awake, inherited from
            // SingletonMonoBehaviour, registers it as the instance at this point.
            Activate(objects);
            // The builders are lambdas, so neither scene's objects are built at registration.
            Addressables.RegisterScene("Assets/AssetBundles/local/scenes/00_PreRalreRoScene.unity",
                () => BuildScene<PreRalreRoSceneController, RalreRoUpdater>("pre-launcher"));
            // This key must stay equal to RalreRoUpdater's LAUNCHER_SCENE_NAME, which is the key
            // it asks AppSceneManager to process.
            Addressables.RegisterScene("Assets/AssetBundles/local/scenes/01_RalreRoScene.unity",
                () => BuildScene<LorvoroLauncherSceneController, PritevanGameUpdater>("launcher"));
            // AppMainManager goes on a new, active object after both scenes are registered and the
            // other boot objects are active.
            return new GameObject("AppMainManager").AddComponent<AppMainManager>();
        }

        /// <summary>A scene's objects: the view, its controller, the updater and its progress UI.</summary>
        public static GameObject[] BuildScene<TController, TUpdater>(string label)
            where TController : BaseSceneController where TUpdater : LorvoroUpdaterBase
        {
            // New creates every object inactive and collects it here, so Activate can enable them
            // all at the end.
            var objects = new List<GameObject>();
            var view = New<LorvoroLauncherSceneView>(objects, label + " view");
            // Picture also registers the image in Screen, so a texture that arrives is reported
            // with its byte count.
            Set(view, "_logo", Picture(objects, label + " logo"));
            Set(view, "_bg", Picture(objects, label + " background"));
            Set(view, "_coverImg", Watch(New<Image>(objects, label + " cover")));
            Set(view, "_launcherVersionTxt", Text(objects, label + " version"));
            // StartButton also adds an Enter-key hook for this button to ScreenPrinter.OnFrame.
            Set(view, "_startGameButton", StartButton(objects, label, out var upgradePanel));
            Set(view, "_upgradeInformationGo", upgradePanel);
            var data = New<LauncherDataBase>(objects, label + " data");
            // Each field gets a text labelled without its underscore: for the pre-launcher,
            // _downloadSpeed becomes "pre-launcher downloadSpeed".
            foreach (var field in new[] { "_downloadSpeed", "_progressPercentage", "_logs", "_elapsedTime", "_sizeProgress", "_softwareVersion" })
                Set(data, field, Text(objects, label + " " + field.TrimStart('_')));
            Set(data, "_dispatcher", New<Dispatcher>(objects, label + " dispatcher"));
            Set(data, "_progressBar", New<ProgressBar>(objects, label + " progress bar"));
            // Set finds _launcherDataBase on LorvoroUpdaterBase by walking up from TUpdater, since
            // the field is private to the base class.
            var updater = New<TUpdater>(objects, label + " updater");
            Set(updater, "_launcherDataBase", data);
            var controller = New<TController>(objects, label + " controller");
            Set(controller, "_view", view);
            Set(controller, "_updater", updater);
            // Objects activate in creation order: view first, controller last.
            Activate(objects);
            return objects.ToArray();
        }

        /// <summary>The same update through the patch library's LauncherBase, in a scene of its own.</summary>
        public static LorvoroLauncher BuildLorvoroLauncherScene()
        {
            var objects = NewScreen();
            var data = New<LauncherData>(objects, "lorvoro data");
            // LauncherData exposes public fields, so only the launcher's private button fields
            // below need Set.
            data.ProgressPercentage = Text(objects, "lorvoro progressPercentage");
            data.DownloadSpeed = Text(objects, "lorvoro downloadSpeed");
            data.ElapsedTime = Text(objects, "lorvoro elapsedTime");
            data.Logs = Text(objects, "lorvoro logs");
            data.Dispatcher = New<Dispatcher>(objects, "lorvoro dispatcher");
            data.ProgressBar = New<ProgressBar>(objects, "lorvoro progress bar");
            var launcher = New<LorvoroLauncher>(objects, "lorvoro");
            // Data is assigned while the launcher object is still inactive.
            launcher.Data = data;
            Set(launcher, "_startGameBtn", StartButton(objects, "lorvoro", out var upgradePanel));
            Set(launcher, "_updateInfoObj", upgradePanel);
            Activate(objects);
            return launcher;
        }

        /// <summary>
        /// Resets the static state shared between screens, then adds the frame-rate setter and
        /// printer that every screen starts with.
        /// </summary>
        static List<GameObject> NewScreen()
        {
            Screen.Clear();
            // Nulling OnFrame drops the previous screen's Start-button hooks, so an old button is
            // never prompted for again.
            ScreenPrinter.OnFrame = null;
            var objects = new List<GameObject>();
            New<SetTargetFrameRate>(objects, "SetTargetFrameRate");
            New<ScreenPrinter>(objects, "ScreenPrinter");
            return objects;
        }

        /// <summary>The Start button; once it shows, Enter clicks it (the player's click).</summary>
        static Button StartButton(List<GameObject> objects, string label, out GameObject upgradePanel)
        {
            // The upgrade panel is only watched; it gets no click hook.
            upgradePanel = Watch(New<Image>(objects, label + " upgrade panel")).gameObject;
            var button = Watch(New<Button>(objects, label + " Start button"));
            button.gameObject.AddComponent<DisableOnAwake>();
            // The context is captured on the main thread, so the click can be posted back there
            // from the console-reading task.
            var main = SynchronizationContext.Current;
            // waiting is set once and never cleared, so each Start button prompts and reads the
            // console at most once.
            var waiting = false;
            ScreenPrinter.OnFrame += () =>
            {
                // The hook waits until the button exists and its own object is active
                // (activeSelf), then prompts.
                if (waiting || !button || !button.gameObject.activeSelf) return;
                waiting = true;
                Console.WriteLine("Press Enter to start the game.");
                // Console.ReadLine blocks, so it runs on a pool thread and the frame loop keeps
                // running.
                Task.Run(() =>
                {
                    Console.ReadLine();
                    // onClick is invoked through the captured context, back on the main thread.
                    main.Post(_ => button.onClick.Invoke(), null);
                });
            };
            return button;
        }

        static RawImage Picture(List<GameObject> objects, string label)
        {
            var image = New<RawImage>(objects, label);
            // A texture of 2048 bytes prints "loaded (2048 bytes)". A destroyed image gives null,
            // which ScreenPrinter skips.
            Screen[label] = () => !image ? null : image.texture is Texture2D texture ? $"loaded ({texture.bytes.Length} bytes)" : "blank";
            return image;
        }

        static T Watch<T>(T shown) where T : Component
        {
            // The entry is keyed by the object's name, which New set to the label; a repeated name
            // replaces the earlier entry.
            Screen[shown.name] = () => !shown ? null : shown.gameObject.activeSelf ? "shown" : "hidden";
            return shown;
        }

        static TMP_Text Text(List<GameObject> objects, string label)
        {
            var text = New<TMP_Text>(objects, label);
            // A destroyed text gives null, so the label simply stops printing.
            Screen[label] = () => text ? text.text : null;
            return text;
        }

        /// <summary>
        /// The object is deactivated before AddComponent, so the component's Awake waits for
        /// Activate.
        /// </summary>
        static T New<T>(List<GameObject> objects, string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            objects.Add(go);
            return go.AddComponent<T>();
        }

        static void Activate(List<GameObject> objects) => objects.ForEach(go => go.SetActive(true));

        /// <summary>Sets a serialized field, as a scene file would.</summary>
        static void Set(object target, string field, object value)
        {
            // The search walks up from the runtime type until some class declares the private
            // field, because DeclaredOnly hides base-class fields. A name that no class declares
            // leaves type null, and the next call throws.
            var type = target.GetType();
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null) type = type.BaseType;
            type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(target, value);
        }
    }

    /// <summary>Prints each screen value that changed since the last frame.</summary>
    public class ScreenPrinter : MonoBehaviour
    {
        /// <summary>
        /// OnFrame holds the Enter hooks that StartButton adds; NewScreen resets it.
        /// </summary>
        public static Action OnFrame;
        /// <summary>
        /// Keeps the last printed value per label, for this printer only.
        /// </summary>
        private readonly Dictionary<string, string> _shown = new Dictionary<string, string>();

        private void Update()
        {
            // The loop runs over a snapshot of Screen, so entries added during printing wait for
            // the next frame.
            foreach (var item in LauncherHost.Screen.ToList())
            {
                var value = item.Value();
                // Null means "not on screen" and is skipped without touching _shown. For example,
                // shown, then null, then shown prints "shown" only once.
                if (value == null || (_shown.TryGetValue(item.Key, out var shown) && shown == value)) continue;
                _shown[item.Key] = value;
                Console.WriteLine($"[screen] {item.Key}: {value}");
            }
            // Hooks run after printing, so a Start button's "shown" line comes before the Enter
            // prompt.
            OnFrame?.Invoke();
        }
    }
}
