// Stand-in for Unity's UI types (UnityEngine.UI, TMPro, textures, UnityEvent): they hold state, nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    /// <summary>Keeps the downloaded image bytes; there is no renderer.</summary>
    public class Texture2D : Texture
    {
        public byte[] bytes { get; internal set; }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action Listeners;
        public void AddListener(Action call) => Listeners += call;
        public void RemoveListener(Action call) => Listeners -= call;
        public void Invoke() => Listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
        public void SetText(string sourceText) => text = sourceText;
    }
}
