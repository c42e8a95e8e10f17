/*
 * A scene context holding only its Addressables key, adding nothing.
 */
namespace RalreRo.Scripts.Core.SceneManager.Base
{
    public class CommonSceneContext : BaseSceneContext
    {
        public CommonSceneContext(string sceneName) : base(sceneName)
        {
        }
    }
}
