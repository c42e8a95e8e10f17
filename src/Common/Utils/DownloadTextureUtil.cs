using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RalreRo.Scripts.Common.Utils
{
    public static class DownloadTextureUtil
    {
        /// <summary>
        /// Downloads the image at url and sets it on the RawImage. A failed, timed-out (timeout in
        /// seconds) or cancelled download throws and leaves the image as it is.
        /// </summary>
        public static async UniTask LoadTexture(string url, RawImage rawImage, int timeout, CancellationToken cancellationToken)
        {
            using (var www = UnityWebRequestTexture.GetTexture(url))
            using (cancellationToken.Register(www.Abort))
            {
                www.timeout = timeout;
                await www.SendWebRequest();
                rawImage.texture = DownloadHandlerTexture.GetContent(www);
            }
        }
    }
}
