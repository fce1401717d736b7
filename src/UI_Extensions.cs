using UnityEngine;

/// <summary>
/// Static forms of the view helpers, for the windows that call them as UI_Extensions.X(...): the
/// same lookups and moves as UIToolkits and TypeExtend.
/// </summary>
public static class UI_Extensions
{
    /// <summary>The component of the named descendant (any depth), or null.</summary>
    public static T FindChild<T>(Transform parent, string childName) where T : Component
    {
        return UIToolkits.FindComponent<T>(parent, childName);
    }

    public static void LocalPositionY(Transform trans, float y)
    {
        TypeExtend.LocalPositionY(trans, y);
    }
}
