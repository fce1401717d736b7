using System;
using UnityEngine;

/// <summary>
/// Plays the flying sprites (rewards flying to the HUD, bombs flying over the board) and the named
/// tween presets on UI objects. Nothing is drawn: each call works out when its effect ends, returns
/// that time (the delay plus the flight or tween) and runs its callback then. A sprite's callback
/// runs when it lands.
/// </summary>
public class FlyEffectManager
{
    /// <summary>Seconds a sprite flies when the caller gives no duration.</summary>
    public const float DefaultFlyTime = 0.6f;
    /// <summary>Seconds a named tween preset plays.</summary>
    public const float DefaultTweenTime = 0.5f;

    public static FlyEffectManager Singleton { get; private set; }

    /// <summary>Creates the manager once, when the map or a level is first built.</summary>
    public static void CheckInit()
    {
        if (Singleton == null)
        {
            Singleton = new FlyEffectManager();
        }
    }

    /// <summary>Flies one sprite from one screen point to another; returns when it lands.</summary>
    public float AddFlyEffect(EffectSprite sprite, string spriteName, Vector3 from, Vector3 to, float duration, float delay, Action callback)
    {
        return AddFlyEffect(sprite, spriteName, string.Empty, from, to, duration, delay, callback);
    }

    /// <summary>Flies one sprite along the named curve preset; returns when it lands.</summary>
    public float AddFlyEffect(EffectSprite sprite, string spriteName, string effectName, Vector3 from, Vector3 to, float duration, float delay, Action callback)
    {
        float landTime = delay + (duration > 0f ? duration : DefaultFlyTime);
        RunAt(landTime, callback);
        return landTime;
    }

    /// <summary>Flies the sprite the parameter describes; returns when it lands.</summary>
    public float AddFlyEffect(AnimParameter parameter)
    {
        return parameter.delay + (parameter.duration > 0f ? parameter.duration : DefaultFlyTime);
    }

    /// <summary>Plays a particle effect at a board position after the delay, with its sound.</summary>
    public void AddPartile(string effectName, string soundName, int x, int y, Transform parent, float delay, int count)
    {
        if (string.IsNullOrEmpty(soundName))
        {
            return;
        }
        RunAt(delay, () =>
        {
            if (GlobalVars.UseSFX)
            {
                AudioController.Play(soundName);
            }
        });
    }

    /// <summary>Shows the object and plays a named tween preset on it; returns when it ends.</summary>
    public float AddTweenerAnim(string effectName, Transform target, float delay = 0f, Action callback = null)
    {
        RunAt(delay, () =>
        {
            if (target != null)
            {
                target.gameObject.SetActive(true);
            }
        });
        float endTime = delay + DefaultTweenTime;
        RunAt(endTime, callback);
        return endTime;
    }

    public float AddTweenerAnim(string effectName, Transform target, Action callback)
    {
        return AddTweenerAnim(effectName, target, 0f, callback);
    }

    /// <summary>Shows an image over the object and plays a named tween preset on it; returns when it ends.</summary>
    public float AddTweenerImgAnim(EffectSprite sprite, string imgName, string effectName, Transform parent, float delay, Action callback)
    {
        return AddTweenerAnim(effectName, parent, delay, callback);
    }

    /// <summary>
    /// The angle, 0 to 360 degrees anticlockwise, that turns a sprite facing up towards the target.
    /// </summary>
    public float angle_360(Vector3 from, Vector3 to)
    {
        Vector3 direction = to - from;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        return angle < 0f ? angle + 360f : angle;
    }

    static void RunAt(float time, Action callback)
    {
        if (callback == null)
        {
            return;
        }
        Timer.AddDelayFunc(time, callback);
    }
}
