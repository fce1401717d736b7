using System;
using UnityEngine;

/// <summary>
/// Plays a named clip of an Animation and runs a callback when the clip has played through.
/// </summary>
public class EffectAnimationManager
{
    static EffectAnimationManager s_singleton;

    public static EffectAnimationManager Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                s_singleton = new EffectAnimationManager();
            }
            return s_singleton;
        }
    }

    public void PlayAnim(Animation anim, string clipName, Action callback)
    {
        float length = 0f;
        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            anim.Play(clipName);
            length = anim[clipName].length / Mathf.Max(0.01f, anim[clipName].speed);
        }
        if (callback != null)
        {
            Timer.AddDelayFunc(length, callback);
        }
    }
}
