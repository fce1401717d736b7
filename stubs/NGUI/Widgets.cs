// Stand-in for NGUI's widgets: UIRect, UIWidget, UILabel, UIBasicSprite, UISprite and UITexture.
// Nothing is drawn: a widget keeps the state the game sets on it (text, sprite name, colour and
// alpha, size, depth) in serialized fields, so Instantiate copies it as Unity would.
using System;
using UnityEngine;

/// <summary>Something with an alpha in the UI tree: a widget or a panel.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }

    public int width
    {
        get { return mWidth; }
        set
        {
            mWidth = Math.Max(0, value);
            if (keepAspectRatio == AspectRatioSource.BasedOnWidth && aspectRatio > 0f)
                mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            mHeight = Math.Max(0, value);
            if (keepAspectRatio == AspectRatioSource.BasedOnHeight)
                mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
        }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    /// <summary>Would be drawn: active, enabled, and not faded out by itself or its panels.</summary>
    public bool isVisible
    {
        get
        {
            if (!isActiveAndEnabled) return false;
            float a = alpha;
            foreach (var p in GetComponentsInParent<UIPanel>()) a *= p.alpha;
            return a > 0.001f;
        }
    }

    public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 20;

    public Color effectColor = Color.black;
    public Effect effectStyle = Effect.None;
    public Vector2 effectDistance = Vector2.one;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f, 1f);
    public int spacingX;
    public int spacingY;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
}

public class UIBasicSprite : UIWidget
{
    [SerializeField] protected float mFillAmount = 1f;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName = "";

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
