using Cysharp.Threading.Tasks;
using UnityEngine;

namespace RalreRo.Scripts.Core.SceneManager.Base
{
    /// <summary>
    /// The controller on a scene's root object: OnCreateScene is awaited once the scene is loaded,
    /// OnDestroyScene before it is unloaded.
    /// </summary>
    public abstract class BaseSceneController : MonoBehaviour
    {
        public abstract UniTask OnCreateScene();

        public abstract UniTask OnDestroyScene();
    }
}
