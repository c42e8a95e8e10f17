/*
 * Shows or hides one black cover object through the single MainUIManager instance.
 */
using UnityEngine;
using RalreRo.Scripts.Common.Singleton;

namespace RalreRo.Scripts.Common.UI
{
    public class MainUIManager : SingletonMonoBehaviour<MainUIManager>
    {
        /// <summary>
        /// Both methods throw if this is unset.
        /// </summary>
        [SerializeField] private GameObject _blackCover;

        public void ShowBlackCover()
        {
            _blackCover.SetActive(true);
        }

        public void HideBlackCover()
        {
            _blackCover.SetActive(false);
        }
    }
}
