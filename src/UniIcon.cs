using UnityEngine;

/// <summary>
/// An icon that can show a sprite of any atlas: SetIcon takes "Atlas:Sprite" (e.g.
/// "UIBoard:Item_Coins") and sets the sprite of its node.
/// </summary>
public class UniIcon : MonoBehaviour
{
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
        sprite.spriteName = separator >= 0 ? icon.Substring(separator + 1) : icon;
        if (pixelPerfect)
        {
            sprite.MakePixelPerfect();
        }
    }
}
