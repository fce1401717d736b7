using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers for finding parts of a view and binding clicks. The finders search all descendants by
/// name, inactive ones included.
/// </summary>
public static class UIToolkits
{
    /// <summary>The first descendant with the given name (the parent itself is not matched).</summary>
    public static Transform FindChild(Transform parent, string childName)
    {
        if (parent == null)
        {
            return null;
        }
        foreach (Transform child in parent)
        {
            if (child.name == childName)
            {
                return child;
            }
        }
        foreach (Transform child in parent)
        {
            var found = FindChild(child, childName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The component of the named descendant; without a name, the first on the parent or any
    /// descendant.
    /// </summary>
    public static T FindComponent<T>(this Transform parent, string childName = null) where T : Component
    {
        if (childName == null)
        {
            return parent == null ? null : parent.GetComponentInChildren<T>(true);
        }
        var child = FindChild(parent, childName);
        if (child == null)
        {
            Debug.LogWarning("No child " + childName + " under " + (parent == null ? "null" : parent.name));
            return null;
        }
        return child.GetComponent<T>();
    }

    public static T FindChild<T>(this Transform parent, string childName) where T : Component
    {
        return FindComponent<T>(parent, childName);
    }

    /// <summary>Adds every T in the parent and its descendants to the list.</summary>
    public static void FindComponents<T>(Transform parent, List<T> result) where T : Component
    {
        result.AddRange(parent.GetComponentsInChildren<T>(true));
    }

    /// <summary>Adds the T of every descendant with the given name, inactive ones included.</summary>
    public static void FindComponents<T>(this Transform parent, string childName, List<T> result) where T : Component
    {
        foreach (var child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child != parent && child.name == childName)
            {
                var component = child.GetComponent<T>();
                if (component != null)
                {
                    result.Add(component);
                }
            }
        }
    }

    /// <summary>A copy of the object placed beside it, under the same parent.</summary>
    public static GameObject Instantiate(GameObject original)
    {
        var copy = Object.Instantiate(original, original.transform.parent);
        copy.name = original.name;
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.localRotation = original.transform.localRotation;
        copy.transform.localScale = original.transform.localScale;
        return copy;
    }

    /// <summary>Adds a click handler beside any the object has: on its UIButton, or else a listener.</summary>
    public static void AddChildComponentMouseClick(this GameObject go, EventDelegate.Callback callback)
    {
        var button = go.GetComponent<UIButton>();
        if (button != null)
        {
            EventDelegate.Add(button.onClick, callback);
        }
        else
        {
            UIEventListener.Get(go).onClick += delegate(GameObject clicked) { callback(); };
        }
    }

    public static bool AddChildComponentMouseClick(this Transform parent, string childName, EventDelegate.Callback callback)
    {
        var child = FindChild(parent, childName);
        if (child == null)
        {
            Debug.LogWarning("No clickable " + childName + " under " + parent.name);
            return false;
        }
        AddChildComponentMouseClick(child.gameObject, callback);
        return true;
    }

    /// <summary>Where a UI object is on the screen, seen by the given camera.</summary>
    public static Vector2 GetUIObjectScreenPos(this Transform trans, Camera camera)
    {
        if (camera == null)
        {
            camera = Camera.main;
        }
        return camera.WorldToScreenPoint(trans.position);
    }
}
