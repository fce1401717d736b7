using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clock readings and delayed calls. AddDelayFunc runs its callback once the delay has passed,
/// from Update, which the application calls every frame.
/// </summary>
public static class Timer
{
    private class DelayFunc
    {
        public float time;
        public Action func;
    }

    private class WaitFunc
    {
        public Func<bool> condition;
        public Action func;
    }

    private static readonly List<DelayFunc> s_delayFuncs = new List<DelayFunc>();
    private static readonly List<WaitFunc> s_waitFuncs = new List<WaitFunc>();

    /// <summary>Seconds since the app started, on the real clock.</summary>
    public static float GetSysTimeSinceStartUp()
    {
        return Time.realtimeSinceStartup;
    }

    /// <summary>Seconds of game time since the app started (scaled by Time.timeScale).</summary>
    public static float GetGameTimeSinceStartUp()
    {
        return Time.time;
    }

    public static void AddDelayFunc(float delay, Action func)
    {
        s_delayFuncs.Add(new DelayFunc { time = GetSysTimeSinceStartUp() + delay, func = func });
    }

    /// <summary>Runs func once, in the first Update in which condition returns true.</summary>
    public static void AddDelayFunc(Func<bool> condition, Action func)
    {
        s_waitFuncs.Add(new WaitFunc { condition = condition, func = func });
    }

    public static void Update()
    {
        float now = GetSysTimeSinceStartUp();
        // A callback may add further delayed calls, so the due ones are taken out first.
        var due = s_delayFuncs.FindAll(d => d.time <= now);
        s_delayFuncs.RemoveAll(d => d.time <= now);
        foreach (var d in due)
        {
            if (d.func != null)
            {
                d.func();
            }
        }
        var met = s_waitFuncs.FindAll(w => w.condition());
        s_waitFuncs.RemoveAll(w => met.Contains(w));
        foreach (var w in met)
        {
            if (w.func != null)
            {
                w.func();
            }
        }
    }
}
