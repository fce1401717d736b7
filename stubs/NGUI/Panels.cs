// Stand-in for NGUI's roots, panels and lists: UIRoot, UIPanel, UIScrollView, SpringPanel, UIGrid and
// UITable. Nothing is clipped or dragged by physics: a panel keeps its alpha, depth and clip region,
// a scroll view moves its panel when told to, and a grid or table lays its active children out.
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

/// <summary>Moves a panel's content to a target, over frames (or at once with no strength).</summary>
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    /// <summary>The spring whose onFinished is running, or null.</summary>
    public static SpringPanel current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    void Update()
    {
        var before = transform.localPosition;
        var after = strength > 0f ? Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.unscaledDeltaTime)) : target;
        if ((after - target).magnitude < 0.5f) after = target;
        Move(after - before);
        if (after == target)
        {
            enabled = false;
            var prev = current;
            current = this;
            try { if (onFinished != null) onFinished(); }
            finally { current = prev; }
        }
    }

    void Move(Vector3 delta)
    {
        var sv = GetComponent<UIScrollView>();
        if (sv != null) { sv.MoveRelative(delta); return; }
        transform.localPosition += delta;
        var panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            var co = panel.clipOffset;
            panel.clipOffset = new Vector2(co.x - delta.x, co.y - delta.y);
        }
    }

    /// <summary>Starts moving the panel on go to pos; with strength 0 or less it moves there at once.</summary>
    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        if (strength <= 0f)
        {
            sp.Move(pos - go.transform.localPosition);
            sp.enabled = false;
        }
        else sp.enabled = true;
        return sp;
    }
}

/// <summary>Lays out its active children in cells, row by row (Horizontal) or column by column.</summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public enum Sorting { None, Alphabetic }
    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;
    public bool repositionNow;
    public OnReposition onReposition;

    void Start() { Reposition(); }

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    /// <summary>The children that are laid out: the active ones (all with hideInactive off), in order.</summary>
    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        if (sorting == Sorting.Alphabetic) list = list.OrderBy(t => t.name, StringComparer.Ordinal).ToList();
        return list;
    }

    public void Reposition()
    {
        var list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int a = maxPerLine > 0 ? i % maxPerLine : i;
            int b = maxPerLine > 0 ? i / maxPerLine : 0;
            var t = list[i];
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * a, -cellHeight * b, z)
                : new Vector3(cellWidth * b, -cellHeight * a, z);
        }
        if (onReposition != null) onReposition();
    }
}

/// <summary>Lays out its active children in columns, each cell as big as its widget, downwards.</summary>
public class UITable : MonoBehaviour
{
    public enum Direction { Down, Up }
    public enum Sorting { None, Alphabetic }
    public delegate void OnReposition();

    public int columns;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public bool hideInactive = true;
    public Vector2 padding = Vector2.zero;
    public bool repositionNow;
    public OnReposition onReposition;

    void Start() { Reposition(); }

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        if (sorting == Sorting.Alphabetic) list = list.OrderBy(t => t.name, StringComparer.Ordinal).ToList();
        return list;
    }

    static Vector2 SizeOf(Transform t)
    {
        var w = t.GetComponent<UIWidget>();
        return w != null ? new Vector2(w.width, w.height) : Vector2.zero;
    }

    public void Reposition()
    {
        var list = GetChildList();
        int cols = columns > 0 ? columns : Math.Max(1, list.Count);
        var colWidth = new float[cols];
        for (int i = 0; i < list.Count; i++) colWidth[i % cols] = Math.Max(colWidth[i % cols], SizeOf(list[i]).x);

        float y = 0f;
        for (int row = 0; row * cols < list.Count; row++)
        {
            float x = 0f, rowHeight = 0f;
            for (int c = 0; c < cols && row * cols + c < list.Count; c++)
            {
                var t = list[row * cols + c];
                t.localPosition = new Vector3(x + padding.x, direction == Direction.Down ? -(y + padding.y) : y + padding.y, t.localPosition.z);
                x += colWidth[c] + padding.x * 2f;
                rowHeight = Math.Max(rowHeight, SizeOf(t).y);
            }
            y += rowHeight + padding.y * 2f;
        }
        if (onReposition != null) onReposition();
    }
}
