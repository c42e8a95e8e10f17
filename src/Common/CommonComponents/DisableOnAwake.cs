/*
 * Deactivates its own GameObject on Awake, so it starts hidden.
 */
using UnityEngine;

namespace RalreRo.Scripts.Common.CommonComponents
{
    public class DisableOnAwake : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.SetActive(false);
        }
    }
}
