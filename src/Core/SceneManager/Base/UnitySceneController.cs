using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace RalreRo.Scripts.Core.SceneManager.Base
{
    public class UnitySceneController : MonoBehaviour
    {
        /// <summary>
        /// Loads the scene under the context's key, records its controller and instance in the
        /// context, then awaits the controller's OnCreateScene.
        /// </summary>
        public async UniTask ProcessScene(BaseSceneContext sceneContext)
        {
            var sceneInstance = await Addressables.LoadSceneAsync(sceneContext.GetSceneName, LoadSceneMode.Additive);

            var sceneController = sceneInstance.Scene.GetRootGameObjects()
                .Select(go => go.GetComponent<BaseSceneController>())
                .FirstOrDefault(controller => controller);

            sceneContext.SetLoadedScene(sceneController, sceneInstance);

            if (sceneController)
            {
                await sceneController.OnCreateScene();
            }
        }
    }
}
