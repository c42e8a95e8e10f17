// Stand-in for Unity's Addressables and scenes: a scene is the set of root objects that the host's
// builder for its key creates; unloading destroys them. Handles complete at once.
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal GameObject[] roots;
        public GameObject[] GetRootGameObjects() => roots.Where(go => go).ToArray();
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public class SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public readonly struct AsyncOperationHandle<T>
    {
        public T Result { get; }
        public AsyncOperationHandle(T result) => Result = result;
        public UniTask<T>.Awaiter GetAwaiter() => UniTask.FromResult(Result).GetAwaiter();
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Func<GameObject[]>> Scenes = new Dictionary<string, Func<GameObject[]>>();
        static bool _initialized;

        /// <summary>For the host: what the scene file under this key would hold.</summary>
        public static void RegisterScene(string key, Func<GameObject[]> build) => Scenes[key] = build;

        public static AsyncOperationHandle<bool> InitializeAsync() => new AsyncOperationHandle<bool>(_initialized = true);

        /// <summary>
        /// The mode is ignored, so loading leaves all other objects in place, whereas Unity's
        /// Single mode closes every other open scene. An unknown key also throws at once here,
        /// where Unity returns a failed handle.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(string key, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!_initialized) throw new InvalidOperationException("Addressables are not initialized.");
            if (!Scenes.TryGetValue(key, out var build)) throw new KeyNotFoundException("No scene under the key " + key);
            return new AsyncOperationHandle<SceneInstance>(new SceneInstance { Scene = new Scene { roots = build() } });
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene)
        {
            foreach (var go in scene.Scene.roots) Object.Destroy(go);
            return new AsyncOperationHandle<SceneInstance>(scene);
        }
    }
}
