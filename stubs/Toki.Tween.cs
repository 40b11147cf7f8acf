// Stand-in for the Toki.Tween library: tweens of an object's transform or an image's colour, run on
// the frame loop. Position is the elapsed fraction of the duration in the direction played.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Image = UnityEngine.UI.Image;

public interface IXTween
{
    float Position { get; }
    bool IsPlaying { get; }
    bool IsLaunched { get; }
    IXTween SetLock();
    void AddOnUpdate(Action listener);
    void AddOnComplete(Action listener);
    void Play(float position);
    void Stop();
    void SetReverse();
    void SetLaunched(bool launched);
}

namespace Toki.Tween
{
    public interface IEasing
    {
        float Ease(float t);
    }

    public class SineEaseInOut : IEasing
    {
        public float Ease(float t)
        {
            return (float)(1 - Math.Cos(Math.PI * t)) / 2;
        }
    }

    public class ExponentialEaseOut : IEasing
    {
        public float Ease(float t)
        {
            return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
        }
    }

    internal class Channel
    {
        public Func<Component, float> get;
        public Action<Component, float> set;
        public float to;
        public float? from;
    }

    public class XHash
    {
        internal readonly List<Channel> channels = new List<Channel>();

        public static XHash New { get { return new XHash(); } }

        // Local position; z is left as it is.
        public XHash AddPosition(float x, float y)
        {
            Add(t => t.localPosition.x, (t, v) => t.localPosition.x = v, x);
            return Add(t => t.localPosition.y, (t, v) => t.localPosition.y = v, y);
        }

        public XHash AddBottom(float bottom)
        {
            return Add(t => t.offsetMin.y, (t, v) => t.offsetMin.y = v, bottom);
        }

        public XHash AddRotationZ(float z)
        {
            return Add(t => t.localEulerAngles.z, (t, v) => t.localEulerAngles.z = v, z);
        }

        public XHash AddScale(Vector3 scale)
        {
            Add(t => t.localScale.x, (t, v) => t.localScale.x = v, scale.x);
            Add(t => t.localScale.y, (t, v) => t.localScale.y = v, scale.y);
            return Add(t => t.localScale.z, (t, v) => t.localScale.z = v, scale.z);
        }

        private XHash Add(Func<RectTransform, float> get, Action<RectTransform, float> set, float to)
        {
            channels.Add(new Channel { get = c => get((RectTransform)c), set = (c, v) => set((RectTransform)c, v), to = to });
            return this;
        }
    }

    public class XColorHash
    {
        internal readonly List<Channel> channels = new List<Channel>();

        public static XColorHash New { get { return new XColorHash(); } }

        public XColorHash AddAlpha(float from, float to)
        {
            channels.Add(new Channel { get = c => ((Image)c).color.a, set = (c, v) => ((Image)c).color.a = v, to = to, from = from });
            return this;
        }
    }

    public static class XTween
    {
        internal static readonly List<Tween> playing = new List<Tween>();

        public static IXTween To(GameObject target, XHash hash, float duration, IEasing easing)
        {
            return new Tween(target.transform, hash.channels, duration, easing);
        }

        public static IXTween ToColor(Image target, XColorHash hash, float duration, IEasing easing)
        {
            return new Tween(target, hash.channels, duration, easing);
        }

        internal static void Tick(float seconds)
        {
            foreach (Tween tween in playing.ToArray())
            {
                if (tween.IsPlaying)
                {
                    tween.Tick(seconds);
                }
            }
        }
    }

    /// <summary>
    /// Start values are taken the first time it plays. Forward moves them to the targets; reversed
    /// moves from the targets back to them.
    /// </summary>
    internal class Tween : IXTween
    {
        private readonly Component _target;
        private readonly List<Channel> _channels;
        private readonly float _duration;
        private readonly IEasing _easing;
        private readonly List<Action> _onUpdate = new List<Action>();
        private readonly List<Action> _onComplete = new List<Action>();
        private float[] _start;
        private bool _reversed;

        public Tween(Component target, List<Channel> channels, float duration, IEasing easing)
        {
            _target = target;
            _channels = channels;
            _duration = duration;
            _easing = easing;
        }

        public float Position { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsLaunched { get; private set; }

        public IXTween SetLock()
        {
            return this;
        }

        public void AddOnUpdate(Action listener)
        {
            _onUpdate.Add(listener);
        }

        public void AddOnComplete(Action listener)
        {
            _onComplete.Add(listener);
        }

        public void Play(float position)
        {
            _start = _start ?? _channels.Select(c => c.from ?? c.get(_target)).ToArray();
            Position = position;
            if (!IsPlaying)
            {
                IsPlaying = true;
                XTween.playing.Add(this);
            }
        }

        public void Stop()
        {
            IsPlaying = false;
            XTween.playing.Remove(this);
        }

        public void SetReverse()
        {
            _reversed = !_reversed;
        }

        public void SetLaunched(bool launched)
        {
            IsLaunched = launched;
        }

        internal void Tick(float seconds)
        {
            Position = Math.Min(1f, Position + seconds / _duration);
            float eased = _easing.Ease(Position);
            for (int i = 0; i < _channels.Count; i++)
            {
                float from = _reversed ? _channels[i].to : _start[i];
                float to = _reversed ? _start[i] : _channels[i].to;
                _channels[i].set(_target, from + (to - from) * eased);
            }

            _onUpdate.ForEach(listener => listener());
            if (Position >= 1f)
            {
                Stop();
                _onComplete.ForEach(listener => listener());
            }
        }
    }
}
