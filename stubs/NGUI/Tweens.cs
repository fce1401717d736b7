// Stand-in for NGUI's tweens: AnimationOrTween, UITweener, TweenPosition, TweenScale, TweenAlpha,
// TweenColor, and TypewriterEffect. A tween runs over frames from its Update (delay, duration,
// style Once/Loop/PingPong, direction); a Once tween ends by disabling itself and then firing
// onFinished, so that a finish handler may play it again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    /// <summary>The tween whose onFinished is running, or null.</summary>
    public static UITweener current;

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [SerializeField] float mFactor;
    [SerializeField] bool mReverse;
    [SerializeField] bool mStarted;
    [SerializeField] float mStartTime;

    public float amountPerDelta { get { return (duration > 0f ? 1f / duration : 1000f) * (mReverse ? -1f : 1f); } }

    public AnimationOrTween.Direction direction
    {
        get { return mReverse ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; }
        set
        {
            if (value == AnimationOrTween.Direction.Toggle) mReverse = !mReverse;
            else mReverse = value == AnimationOrTween.Direction.Reverse;
        }
    }

    protected virtual void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float now = ignoreTimeScale ? Time.unscaledTime : Time.time;
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = now + delay;
        }
        if (now < mStartTime) return;

        mFactor += amountPerDelta * delta;
        if (style == Style.Loop)
        {
            if (mFactor > 1f || mFactor < 0f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 2f - mFactor; mReverse = !mReverse; }
            else if (mFactor < 0f) { mFactor = -mFactor; mReverse = !mReverse; }
            mFactor = Mathf.Clamp01(mFactor);
        }

        if (style == Style.Once && (duration <= 0f || mFactor >= 1f || mFactor <= 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            Finished();
        }
        else Sample(mFactor, false);
    }

    void Finished()
    {
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = prev; }
    }

    /// <summary>Applies the tween at the given factor (0..1), through its easing method.</summary>
    public void Sample(float factor, bool isFinished)
    {
        float f = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: f = 1f - Mathf.Cos(f * Mathf.PI * 0.5f); break;
            case Method.EaseOut: f = Mathf.Sin(f * Mathf.PI * 0.5f); break;
            case Method.EaseInOut: f = 0.5f - 0.5f * Mathf.Cos(f * Mathf.PI); break;
            case Method.BounceIn: f = 1f - Bounce(1f - f); break;
            case Method.BounceOut: f = Bounce(f); break;
        }
        OnUpdate(f, isFinished);
    }

    static float Bounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }

    /// <summary>Plays forward or in reverse from where the tween is.</summary>
    public void Play(bool forward)
    {
        mReverse = !forward;
        enabled = true;
    }

    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    /// <summary>Goes back to the start of the current direction, its delay to wait again.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mReverse ? 1f : 0f;
        Sample(mFactor, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

/// <summary>
/// Tweens the local position from 'from' to 'to'. A tween whose from and to were both left at their
/// defaults (the views here carry no values) takes the node's own position for both, so it keeps
/// the node where it is.
/// </summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    void Awake()
    {
        if (from == Vector3.zero && to == Vector3.zero) from = to = value;
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

/// <summary>Tweens the local scale from 'from' to 'to'.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    void Awake()
    {
        if (from == Vector3.one && to == Vector3.one) from = to = value;
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

/// <summary>Tweens the alpha of the object's widget or panel.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect Rect
    {
        get
        {
            var r = GetComponent<UIRect>();
            return r != null ? r : GetComponentInChildren<UIRect>(true);
        }
    }

    public float value
    {
        get { var r = Rect; return r != null ? r.alpha : 1f; }
        set { var r = Rect; if (r != null) r.alpha = value; }
    }

    void Awake()
    {
        if (from == 1f && to == 1f) from = to = value;
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

}

/// <summary>Tweens the colour of the object's widget.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get { var w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
        set { var w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
    }

    void Awake()
    {
        if (from == Color.white && to == Color.white) from = to = value;
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

}

/// <summary>
/// Types out the text of the UILabel beside it, charsPerSecond letters a second. It starts from the
/// label's text when enabled, on ResetToBeginning, or when the game sets a new text on the label.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
    /// <summary>The effect whose onFinished is running, or null.</summary>
    public static TypewriterEffect current;

    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [NonSerialized] UILabel mLabel;
    [NonSerialized] string mFullText;
    [NonSerialized] string mShown;
    [NonSerialized] float mShownChars;
    [NonSerialized] bool mActive;

    /// <summary>True while text is still being typed.</summary>
    public bool isActive { get { return mActive; } }

    UILabel Label { get { if (mLabel == null) mLabel = GetComponent<UILabel>(); return mLabel; } }

    void OnEnable() { if (!mActive) Begin(); }

    void Begin()
    {
        var label = Label;
        mFullText = label != null ? label.text : "";
        mShownChars = 0f;
        mActive = true;
        Show(0);
    }

    void Show(int count)
    {
        mShown = mFullText.Substring(0, Math.Min(count, mFullText.Length));
        if (Label != null) Label.text = mShown;
    }

    void Update()
    {
        if (!mActive) return;
        if (Label != null && Label.text != mShown) Begin(); // the game put a new text on the label
        if (mFullText.Length == 0) return; // nothing to type yet
        mShownChars += Math.Max(1, charsPerSecond) * Time.unscaledDeltaTime;
        int count = (int)mShownChars;
        if (count >= mFullText.Length) Finish();
        else if (count != mShown.Length) Show(count);
    }

    /// <summary>Types the label's current text again from its first letter.</summary>
    public void ResetToBeginning()
    {
        mActive = false;
        Begin();
        enabled = true;
    }

    /// <summary>Shows the whole text at once and fires onFinished.</summary>
    public void Finish()
    {
        if (!mActive) return;
        mActive = false;
        if (Label != null) Label.text = mFullText;
        mShown = mFullText;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = prev; }
    }
}
