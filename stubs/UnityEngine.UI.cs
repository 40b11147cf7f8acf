// Stand-in for Unity's UI, events and pointer clicks: images, buttons and toggles with their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (Action call in _listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddListener(Action<T> call)
        {
            _listeners.Add(call);
        }

        public void Invoke(T value)
        {
            foreach (Action<T> call in _listeners.ToArray())
            {
                call(value);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class RawImage : Component
    {
        public Texture texture;
    }

    public class Button : Component, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Fires on every click here. Unity's Button ignores clicks other than the left button,
            // and clicks while it is inactive or not interactable.
            onClick.Invoke();
        }
    }

    /// <summary>
    /// A click flips isOn; a new isOn value raises onValueChanged, the same value does not.
    /// </summary>
    public class Toggle : Component, IPointerClickHandler
    {
        private bool _isOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Flips even when inactive or not interactable, unlike Unity's Toggle.
            isOn = !isOn;
        }
    }
}
