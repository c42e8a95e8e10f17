/*
 * A singleton whose InitManager awaits Addressables.InitializeAsync, so a startup sequence can
 * finish Addressables setup before its next step.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RalreRo.Scripts.Common.Singleton;

namespace RalreRo.Scripts.Core
{
    public class AppAssetManager : SingletonMonoBehaviour<AppAssetManager>
    {
        private List<string> _initialAsset = new List<string>();

        public async UniTask InitManager()
        {
            await Addressables.InitializeAsync();
        }
    }
}
