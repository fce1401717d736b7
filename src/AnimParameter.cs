using UnityEngine;

/// <summary>
/// How a flying or tweened sprite plays: its sprite and effect names, and the delay, duration,
/// rotation, scale and position it runs through.
/// </summary>
public class AnimParameter
{
    public EffectSprite spriteAtlast = EffectSprite.GameElemSprite1;
    public bool justImg;
    public string imgName;
    public string effectName;
    public float delay;
    public float duration;
    public Vector3 rotationFrom = Vector3.zero;
    public Vector3 rotationTo = Vector3.zero;
    public float roattionDuration;
    public Vector3 scaleFrom = Vector3.one;
    public Vector3 scaleTo = Vector3.one;
    public float scaleDuration;
    public Vector3 posFrom = Vector3.zero;
    public Vector3 posTo = Vector3.zero;
}
