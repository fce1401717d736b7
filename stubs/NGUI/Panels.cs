// Stand-in for NGUI's roots, panels and scroll views: UIRoot, UIPanel and UIScrollView. Nothing is
// clipped or dragged by physics: a panel keeps its alpha, depth and clip region, and a scroll view
// moves its panel when told to.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>The top of an NGUI tree: how the virtual screen height is chosen.</summary>
public class UIRoot : MonoBehaviour
{
    public enum Scaling { PixelPerfect, FixedSize, FixedSizeOnMobiles }

    public Scaling scalingStyle = Scaling.FixedSize;
    public int manualHeight = 1136;
    public int minimumHeight = 1136;
    public int maximumHeight = 1136;

    /// <summary>The height the UI is laid out for.</summary>
    public int activeHeight
    {
        get
        {
            if (scalingStyle == Scaling.PixelPerfect) return Mathf.Clamp(Screen.height, minimumHeight, Math.Max(minimumHeight, maximumHeight));
            return manualHeight;
        }
    }
}

/// <summary>A group of widgets drawn together, with an alpha, a depth and a clip region.</summary>
public class UIPanel : UIRect
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector2 mClipOffset;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Clipping mClipping = Clipping.None;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

    /// <summary>The size of the visible area: the clip region's size, or the screen's without clipping.</summary>
    public Vector2 GetViewSize()
    {
        if (mClipping != Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        var root = GetComponentInParent<UIRoot>();
        float h = root != null ? root.activeHeight : Screen.height;
        return new Vector2(h * Screen.width / Screen.height, h);
    }
}

/// <summary>
/// A panel's content moved by dragging. Here it moves only when told (ResetPosition); moving the
/// content shifts the panel's clipOffset the other way, as NGUI does.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    [SerializeField] bool mHasStart;
    [SerializeField] Vector3 mStartPosition;
    [SerializeField] Vector2 mStartClipOffset;
    [SerializeField] Vector2 mDragAmount;
    [NonSerialized] UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    void Awake() { RememberStart(); }

    void RememberStart()
    {
        if (mHasStart) return;
        mHasStart = true;
        mStartPosition = transform.localPosition;
        mStartClipOffset = panel != null ? panel.clipOffset : Vector2.zero;
    }

    /// <summary>Moves the content back to where it started: the top (or left) of the list.</summary>
    public void ResetPosition()
    {
        RememberStart();
        transform.localPosition = mStartPosition;
        if (panel != null) panel.clipOffset = mStartClipOffset;
        mDragAmount = Vector2.zero;
    }
}
