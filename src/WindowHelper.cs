/*
 * Keeps at most one loading mark per window in a static dictionary. The first LoadingData call
 * with loading true copies StartObjects/DataLoading under the window's view. Later calls switch
 * that same mark on or off again. Entries stay in the dictionary after their mark is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a "loading data" mark over a window while its data is fetched. Update takes the mark off
/// windows that have been hidden.
/// </summary>
public static class WindowHelper
{
    private static readonly Dictionary<UIWindow, GameObject> s_marks = new Dictionary<UIWindow, GameObject>();

    public static void LoadingData(UIWindow window, bool loading = true, string text = null)
    {
        GameObject mark;
        // When the window has no entry, mark stays null, so a call with loading false does
        // nothing.
        s_marks.TryGetValue(window, out mark);
        if (!loading)
        {
            if (mark != null)
            {
                mark.SetActive(false);
            }
            return;
        }
        // A mark destroyed with its view compares equal to null here, so a new one is made.
        if (mark == null)
        {
            mark = (GameObject)Object.Instantiate(Resources.Load("StartObjects/DataLoading"), window.mUIObject.transform);
            mark.name = "DataLoading";
            s_marks[window] = mark;
        }
        var label = mark.GetComponentInChildren<UILabel>(true);
        if (label != null)
        {
            // The label is set on every showing, so text from an earlier call does not carry over.
            label.text = text ?? Localization.Get("LoadingData");
        }
        mark.SetActive(true);
    }

    public static void Update()
    {
        foreach (var pair in s_marks)
        {
            if (pair.Value != null && pair.Value.activeSelf && !pair.Key.Visible)
            {
                pair.Value.SetActive(false);
            }
        }
    }
}
