// Stand-in for the Unity side of UniTask and UniRx, whose own Unity files are left out of the build.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Cysharp.Threading.Tasks
{
    public static class ComponentCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component) =>
            component.destroyCancellation.Token;
    }
}

namespace UniRx
{
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
    }

    public static class ComponentObservableExtensions
    {
        /// <summary>Disposed when the component is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            component.destroyCancellation.Token.Register(disposable.Dispose);
            return disposable;
        }

        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            Observable.FromEvent(h => button.onClick.AddListener(h), h => button.onClick.RemoveListener(h));
    }
}
