using UnityEngine;

/// <summary>
/// The full-screen effects over the board: the blur and the colour mask behind the menus and
/// windows, and the shader effects of big blasts (the frame flash, the focus, the shock wave, the
/// sphere and the camera shake). Nothing is drawn here: the mask's node is switched on and off, and
/// each shader effect is remembered with its position until its time is over.
/// </summary>
public class CameraEffectManager
{
    /// <summary>Seconds a frame flash, a focus, a shock wave or a sphere plays.</summary>
    const float EffectTime = 0.5f;

    public static CameraEffectManager Singleton { get; private set; }

    UISprite m_colorMask;
    bool m_blurred;
    string m_effectName;
    Vector2 m_effectPos;
    float m_effectEndTime;

    public CameraEffectManager()
    {
        Singleton = this;
    }

    /// <summary>The sprite that darkens the screen while the board is blurred.</summary>
    public void SetColorMask(UISprite mask)
    {
        m_colorMask = mask;
        if (m_colorMask != null)
        {
            m_colorMask.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Blurs the board (or clears the blur); rapid skips the fade, and showMask darkens the screen
    /// with the colour mask as well.
    /// </summary>
    public void BlurGameArea(bool blur, bool rapid, bool showMask)
    {
        m_blurred = blur;
        if (m_colorMask != null)
        {
            m_colorMask.gameObject.SetActive(blur && showMask);
        }
    }

    public void EndBlurRapid()
    {
        BlurGameArea(false, true, false);
    }

    public void StartFrameEffect()
    {
        StartEffect("Frame", 0, 0, EffectTime);
    }

    public void AddShpereEffect(int x, int y)
    {
        StartEffect("Sphere", x, y, EffectTime);
    }

    public void AddShockWavesEffect(int x, int y)
    {
        StartEffect("ShockWaves", x, y, EffectTime);
    }

    /// <summary>Focuses on a point: zooms in over inTime, holds, and eases back over outTime.</summary>
    public void AddForcusEffect(int x, int y, float inTime, float outTime, float scale, float holdTime)
    {
        StartEffect("Focus", x, y, inTime + holdTime + outTime);
    }

    public void AddShakeCameraEffect(float duration, float amount, float frequency, float decay)
    {
        StartEffect("Shake", 0, 0, duration);
    }

    void StartEffect(string name, int x, int y, float duration)
    {
        m_effectName = name;
        m_effectPos = new Vector2(x, y);
        m_effectEndTime = Time.time + duration;
    }
}
