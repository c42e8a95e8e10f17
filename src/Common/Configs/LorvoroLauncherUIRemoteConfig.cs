/*
 * Downloads a JSON UI config from the launcher's remote config location and keeps the deserialized
 * result in a static field. Later calls return that stored object unless forceRetrieve is set. The
 * config is a list of image entries, each pairing a GameObject path with an image string.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace RalreRo.Scripts.Common.Configs
{
    public class LorvoroLauncherUIRemoteConfig : ScriptableObject
    {
        private const string CONFIG_FILE_NAME = "ui_remote_config.json";
        private static LorvoroLauncherSceneUIConfig configInstance;


        public static async UniTask<LorvoroLauncherSceneUIConfig> GetLorvoroLauncherSceneConfig(bool forceRetrieve = false)
        {
            // A stored result is reused only if it is non-null, so a fetch that deserialized to
            // null is retried on the next call.
            if(configInstance != null && !forceRetrieve) return configInstance;
            
            var launcherConfig = LauncherDataConfig.GetConfig();

            var downloadRootPath = System.IO.Path.Combine(launcherConfig.BaseUrl, launcherConfig.ConfigRemoteLocation);
            Debug.Log($"[LorvoroLauncherUIRemoteConfig] Download Root Path: {downloadRootPath}");

            var configFilePath = System.IO.Path.Combine(downloadRootPath, CONFIG_FILE_NAME).Replace('\\', '/');
            Debug.Log($"[LorvoroLauncherUIRemoteConfig] Download config File Path: {configFilePath}");

            using UnityWebRequest www = new UnityWebRequest(configFilePath);
            www.downloadHandler = new DownloadHandlerBuffer();
            await www.SendWebRequest();

            // Each fetch, forced or not, overwrites the stored config.
            configInstance = JsonConvert.DeserializeObject<LorvoroLauncherSceneUIConfig>(www.downloadHandler.text);
            return configInstance;
        }
    }
    
    
    [System.Serializable]
    public class LorvoroLauncherSceneUIConfig
    {
        [JsonProperty("image_configs")]
        public System.Collections.Generic.List<ImageConfig> ImageConfigs = new System.Collections.Generic.List<ImageConfig>();
    }

    [System.Serializable]
    public class ImageConfig
    {
        public string GameObjectPath;
        public string ImageString;
    }
    
}
