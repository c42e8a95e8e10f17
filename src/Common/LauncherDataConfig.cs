/*
 * Reads the launcher's settings from a JSON file in the streaming assets folder on every GetConfig
 * call. Json.NET fills the public fields by name, and CustomConfigEnv accepts DEV or PRD, by name
 * or by number.
 */
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace RalreRo.Scripts.Common
{
    /// <summary>
    /// The launcher's local settings, read from launcher_data_config.json in the streaming assets.
    /// </summary>
    public class LauncherDataConfig
    {
        public enum ConfigEnvironment
        {
            DEV,
            PRD,
        }

        private const string CONFIG_FILE_NAME = "launcher_data_config.json";

        public string BaseUrl;
        public string ConfigRemoteLocation;
        public string AssetRemoteLocation;
        public string GamePatchRemoteLocation;
        public string LauncherExeName;
        public string GameExeName;
        public ConfigEnvironment CustomConfigEnv;

        public static LauncherDataConfig GetConfig()
        {
            var path = Path.Combine(Application.streamingAssetsPath, CONFIG_FILE_NAME);
            // A missing file throws from File.ReadAllText, and nothing is cached.
            return JsonConvert.DeserializeObject<LauncherDataConfig>(File.ReadAllText(path));
        }
    }
}
