using UnityEngine;

namespace RalreRo.Scripts.Common.Singleton
{
    /// <summary>
    /// One live component of T: the first one to wake, or the one that instance finds or creates
    /// when there is none. OnCreateSingleton runs once for it.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        private static T _instance;

        public static T instance
        {
            get
            {
                if (!_instance)
                {
                    var found = FindObjectOfType<T>();
                    if (found) found.Register();
                    else new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            Register();
        }

        private void Register()
        {
            if (_instance) return;
            _instance = (T)this;
            OnCreateSingleton();
        }

        protected virtual void OnCreateSingleton()
        {
        }
    }
}
