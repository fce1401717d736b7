using UnityEngine;

/// <summary>
/// An icon that can show a sprite of any atlas: SetIcon takes "Atlas:Sprite" (e.g.
/// "UIBoard:Item_Coins") and sets the sprite of its node.
/// </summary>
public class UniIcon : MonoBehaviour
{
    /// <summary>The atlas of the sprite shown.</summary>
    public string AtlasName { get; private set; }

    public void SetIcon(string icon, bool pixelPerfect)
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite == null)
        {
            sprite = GetComponentInChildren<UISprite>(true);
        }
        if (sprite == null || string.IsNullOrEmpty(icon))
        {
            return;
        }
        int separator = icon.IndexOf(':');
        AtlasName = separator >= 0 ? icon.Substring(0, separator) : string.Empty;
        sprite.spriteName = separator >= 0 ? icon.Substring(separator + 1) : icon;
        if (pixelPerfect)
        {
            sprite.MakePixelPerfect();
        }
    }
}
