// Stand-in for the timer asset: Register runs an action once, on the first frame at or after its time.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Timer
{
    internal static readonly List<Timer> pending = new List<Timer>();
    private float _due;
    private Action _onComplete;

    public static void Register(float duration, Action onComplete)
    {
        pending.Add(new Timer { _due = PlayerLoop.time + duration, _onComplete = onComplete });
    }

    internal static void Tick(float now)
    {
        foreach (Timer timer in pending.ToArray())
        {
            if (timer._due <= now)
            {
                pending.Remove(timer);
                timer._onComplete();
            }
        }
    }
}
