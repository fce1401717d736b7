// Stand-in for NGUI's input controls: UIInput and UIToggle. Each keeps its
// value in a serialized field and runs its onChange list (with its static current set) when the
// value changes. There is no keyboard: the host's "type" command sets UIInput.value.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A text field. Its value shows on its label, or the default text while it is empty.</summary>
public class UIInput : MonoBehaviour
{
    /// <summary>The input whose onChange or onSubmit is running, or null.</summary>
    public static UIInput current;

    public UILabel label;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText;
    [NonSerialized] bool mSelected;

    /// <summary>The label that shows the value; by default the first one at or under the input.
    /// Its first text is the default text.</summary>
    UILabel EnsureLabel()
    {
        if (label == null) label = GetComponentInChildren<UILabel>(true);
        if (label != null && mDefaultText == null) mDefaultText = label.text;
        return label;
    }

    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? "";
            bool changed = value != mValue;
            mValue = value;
            UpdateLabel();
            if (changed) Changed(onChange);
        }
    }

    /// <summary>The value under its old name.</summary>
    public string text { get { return value; } set { this.value = value; } }

    public bool isSelected { get { return mSelected; } set { mSelected = value; } }

    void Awake()
    {
        EnsureLabel();
        if (mValue.Length > 0) UpdateLabel();
    }

    void UpdateLabel()
    {
        var l = EnsureLabel();
        if (l != null) l.text = mValue.Length > 0 ? mValue : (mDefaultText ?? "");
    }

    void Changed(List<EventDelegate> list)
    {
        var prev = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = prev; }
    }
}

/// <summary>A check box or, with a group number, one of a set of radio buttons. A click flips it.</summary>
public class UIToggle : MonoBehaviour
{
    /// <summary>The toggle whose onChange is running, or null.</summary>
    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool mValue;

    public bool value { get { return mValue; } set { Set(value, true); } }

    /// <summary>Sets the value without running onChange.</summary>
    public void SetWithoutTrigger(bool state) { Set(state, false); }

    void Set(bool state, bool notify)
    {
        if (state == mValue) return;
        if (!state && group != 0 && OthersOn() == 0) return; // one of a group stays on
        if (state && group != 0)
            foreach (var other in FindObjectsOfType<UIToggle>())
                if (other != this && other.group == group && other.mValue) other.Apply(false, notify);
        Apply(state, notify);
    }

    void Apply(bool state, bool notify)
    {
        mValue = state;
        if (!notify) return;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = prev; }
    }

    int OthersOn()
    {
        int n = 0;
        foreach (var other in FindObjectsOfType<UIToggle>())
            if (other != this && other.group == group && other.mValue) n++;
        return n;
    }

    void OnClick()
    {
        if (!enabled) return;
        value = !value;
    }
}
