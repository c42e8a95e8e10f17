/*
 * Applies the serialized vSync count and target frame rate once, at Awake.
 */
using UnityEngine;

namespace RalreRo.Scripts.Common.CommonComponents
{
    public class SetTargetFrameRate : MonoBehaviour
    {
        [SerializeField] int _vSyncCount = 0;
        [SerializeField] int fpsTarget = 60;

        void Awake()
        {
            // A nonzero vSync count makes Unity ignore targetFrameRate.
            QualitySettings.vSyncCount = _vSyncCount;
            Application.targetFrameRate = fpsTarget;
        }
    }
}
