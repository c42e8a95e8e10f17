/*
 * Holds the launcher scene's UI references and offers show/hide calls for the cover, start button
 * and upgrade info, the start button's clicks as an observable, and logo and background downloads
 * through DownloadTextureUtil, which log a failure's message and rethrow it.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using RalreRo.Scripts.Common.Utils;

namespace RalreRo.Scripts.Scene.RalreRo
{
    public class LorvoroLauncherSceneView : MonoBehaviour
    {
        [SerializeField] private RawImage _logo;
        [SerializeField] private RawImage _bg;

        [SerializeField] private Image _coverImg;
        [SerializeField] private TMP_Text _launcherVersionTxt;

        [Header("Game Button")]
        [SerializeField] private Button _startGameButton;

        [SerializeField] private GameObject _upgradeInformationGo;
        
        /// <summary>
        /// Passed unchanged as the timeout argument of both texture downloads.
        /// </summary>
        const int TIME_OUT = 60;

        /// <summary>
        /// Each read returns a fresh observable over the same button's clicks.
        /// </summary>
        public IObservable<Unit> OnClickStartButtonAsObservable => _startGameButton.OnClickAsObservable();

        private void Awake()
        {
            // The version label is optional; without it Awake does nothing.
            if (_launcherVersionTxt != null)
            {
                _launcherVersionTxt.SetText("Launcher ver: " + Application.version);
            }
        }

        public void ShowCoverImg(bool isShow)
        {
            _coverImg.gameObject.SetActive(isShow);
        }

        public void ShowStartGameButton(bool isShow)
        {
            _startGameButton.gameObject.SetActive(isShow);
        }

        public void ShowUpgradeInformation(bool isShow)
        {
            _upgradeInformationGo.SetActive(isShow);
        }

        public async UniTask LoadLogo(string url, CancellationToken cancellationToken)
        {
            try
            {
                await DownloadTextureUtil.LoadTexture(url, _logo, TIME_OUT, cancellationToken);
            }
            catch (Exception e)
            {
                // Only the message is logged and the exception rethrown, so callers such as
                // LoadBackgroundImage still see the failure.
                Debug.LogError(e.Message);
                throw;
            }
        }

        public async UniTask LoadBackground(string url, CancellationToken cancellationToken)
        {
            try
            {
                await DownloadTextureUtil.LoadTexture(url, _bg, TIME_OUT, cancellationToken);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                throw;
            }
        }
    }
}
