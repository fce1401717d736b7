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

    public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; } }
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
    public int sortingOrder;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Clipping clipping { get { return mClipping; } set { mClipping = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

    /// <summary>The clip rectangle: centre x, y, then width and height.</summary>
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

    /// <summary>The size of the visible area: the clip region's size, or the screen's without clipping.</summary>
    public Vector2 GetViewSize()
    {
        if (mClipping != Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        var root = GetComponentInParent<UIRoot>();
        float h = root != null ? root.activeHeight : Screen.height;
        return new Vector2(h * Screen.width / Screen.height, h);
    }

    public void Refresh() { }
}

/// <summary>
/// A panel's content moved by dragging. Here it moves only when told (ResetPosition, MoveRelative,
/// MoveAbsolute, SetDragAmount); moving the content shifts the panel's clipOffset the other way, as
/// NGUI does.
/// </summary>
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;
    public bool disableDragIfFits;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;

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

    public bool isDragging { get { return false; } }

    /// <summary>The last drag amount set, 0..1 on each axis.</summary>
    public Vector2 dragAmount { get { return mDragAmount; } }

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

    /// <summary>Moves the content by the given offset, and the clip region the other way.</summary>
    public void MoveRelative(Vector3 relative)
    {
        RememberStart();
        transform.localPosition += relative;
        if (panel != null)
        {
            var co = panel.clipOffset;
            panel.clipOffset = new Vector2(co.x - relative.x, co.y - relative.y);
        }
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        var a = transform.InverseTransformPoint(absolute);
        var b = transform.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    /// <summary>Keeps the drag amount; 0, 0 is the start, where ResetPosition puts the content.</summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        RememberStart();
        mDragAmount = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
        if (mDragAmount == Vector2.zero)
        {
            transform.localPosition = mStartPosition;
            if (panel != null) panel.clipOffset = mStartClipOffset;
        }
    }

    public void RestrictWithinBounds(bool instant) { }
    public void InvalidateBounds() { }
    public void UpdateScrollbars(bool recalculateBounds) { }
    public void UpdatePosition() { }
}
