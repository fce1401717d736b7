// Stand-in for NGUI's buttons and events: EventDelegate, UICamera (Notify, current, currentTouch),
// UIEventListener, UIButtonColor and UIButton. A click is a message: UICamera.Notify(go, "OnClick",
// null) sends OnClick to the object's scripts; UIButton.OnClick runs its onClick list with
// UIButton.current set, only while the button is enabled.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One callback in a list such as UIButton.onClick. A callback on a script's method also keeps the
/// script and the method's name, which Instantiate copies, so a copied button calls the copy's method
/// (a delegate itself is not copied, as in Unity).
/// </summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [NonSerialized] Callback mCallback;
    public bool oneShot;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }

    void Set(Callback call)
    {
        mCallback = call;
        mTarget = call == null ? null : call.Target as MonoBehaviour;
        mMethodName = mTarget == null ? null : call.Method.Name;
    }

    bool Matches(Callback call)
    {
        if (call == null) return false;
        if (mCallback != null) return mCallback.Equals(call);
        return mTarget != null && ReferenceEquals(call.Target, mTarget) && call.Method.Name == mMethodName;
    }

    /// <summary>Calls the callback; false when there is nothing to call.</summary>
    public bool Execute()
    {
        if (mCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            var m = mTarget.GetType().GetMethod(mMethodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null) mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
        }
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    /// <summary>Runs every callback of the list in order; one-shot ones are removed first.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var del in list.ToArray())
        {
            if (del == null) continue;
            if (del.oneShot) list.Remove(del);
            del.Execute();
        }
    }

    /// <summary>Replaces the list's callbacks with this one.</summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        var del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    /// <summary>Adds the callback unless the list already has it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (var d in list)
            if (d != null && d.Matches(callback)) return d;
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }
}

/// <summary>
/// The UI's event source. Nothing is ray-cast here: the host (or a test) names the object and
/// Notify sends it the message, with current and currentTouch set while it runs.
/// </summary>
public class UICamera : MonoBehaviour
{
    /// <summary>The touch (or mouse) that an event belongs to.</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public GameObject current;
        public GameObject pressed;
        public GameObject last;
        public int clickCount;
    }

    /// <summary>The UICamera handling the event being sent, or null.</summary>
    public static UICamera current;
    /// <summary>The touch of the event being sent, or null outside of one.</summary>
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -1;
    public static Vector2 lastTouchPosition;

    [NonSerialized] Camera mCamera;
    public Camera cachedCamera { get { if (mCamera == null) mCamera = GetComponent<Camera>(); return mCamera; } }

    /// <summary>Sends the message to the object's scripts, as NGUI does for a touch on it.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        var prevCamera = current;
        var prevTouch = currentTouch;
        var prevId = currentTouchID;
        try
        {
            if (current == null) current = FindForLayer(go.layer);
            if (currentTouch == null)
            {
                Vector2 p = Input.mousePosition;
                currentTouch = new MouseOrTouch { pos = p, lastPos = p, current = go, pressed = go, last = go, clickCount = 1 };
                currentTouchID = -1;
            }
            lastTouchPosition = currentTouch.pos;
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
        finally
        {
            current = prevCamera;
            currentTouch = prevTouch;
            currentTouchID = prevId;
        }
    }

    static UICamera FindForLayer(int layer)
    {
        UICamera first = null;
        foreach (var cam in FindObjectsOfType<UICamera>())
        {
            if (!cam.isActiveAndEnabled) continue;
            if (first == null) first = cam;
            var c = cam.cachedCamera;
            if (c != null && (c.cullingMask & (1 << layer)) != 0) return cam;
        }
        return first;
    }
}

/// <summary>Forwards the clicks an object gets to its delegate: UIEventListener.Get(go).onClick += ...</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    void OnClick() { if (onClick != null) onClick(gameObject); }

    /// <summary>The object's listener, added if it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        var listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

/// <summary>A button's colour states. The colours are applied to the target widget at once.</summary>
public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(0.88f, 0.88f, 0.88f, 1f);
    public Color pressed = new Color(0.72f, 0.72f, 0.72f, 1f);
    public Color disabledColor = Color.grey;

    [SerializeField] protected Color mDefaultColor = Color.white;
    [SerializeField] protected bool mInitDone;
    [SerializeField] protected State mState = State.Normal;

    /// <summary>The colour of the Normal state; by default the target widget's own colour.</summary>
    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set
        {
            Init();
            mDefaultColor = value;
            if (mState == State.Normal) ApplyColor(value);
        }
    }

    public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

    protected UIWidget TargetWidget
    {
        get
        {
            var target = tweenTarget != null ? tweenTarget : gameObject;
            return target.GetComponent<UIWidget>();
        }
    }

    protected void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        var w = TargetWidget;
        if (w != null) mDefaultColor = w.color;
    }

    protected virtual void Awake() { Init(); }

    public virtual void SetState(State state, bool instant)
    {
        Init();
        mState = state;
        switch (state)
        {
            case State.Hover: ApplyColor(hover); break;
            case State.Pressed: ApplyColor(pressed); break;
            case State.Disabled: ApplyColor(disabledColor); break;
            default: ApplyColor(mDefaultColor); break;
        }
    }

    void ApplyColor(Color c)
    {
        var w = TargetWidget;
        if (w != null) w.color = c;
    }
}

/// <summary>A clickable button: OnClick runs onClick with UIButton.current set, when isEnabled.</summary>
public class UIButton : UIButtonColor
{
    /// <summary>The button whose onClick is running, or null.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] string mNormalSprite;
    public bool pixelSnap;

    [SerializeField] bool mIsEnabled = true;

    /// <summary>The sprite of the Normal state: setting it draws it on the target sprite, as NGUI does.</summary>
    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            var sprite = TargetWidget as UISprite;
            if (sprite != null) sprite.spriteName = value;
        }
    }

    /// <summary>Clickable: the script is enabled, isEnabled was not turned off and any collider is enabled.</summary>
    public override bool isEnabled
    {
        get
        {
            if (!enabled || !mIsEnabled) return false;
            var col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            mIsEnabled = value;
            var col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        var sprite = TargetWidget as UISprite;
        if (sprite != null && string.IsNullOrEmpty(normalSprite)) normalSprite = sprite.spriteName;
    }

    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        var sprite = TargetWidget as UISprite;
        if (sprite == null) return;
        if (state == State.Normal && !string.IsNullOrEmpty(normalSprite)) sprite.spriteName = normalSprite;
    }

    protected virtual void OnClick()
    {
        if (!isEnabled) return;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = prev; }
    }
}
