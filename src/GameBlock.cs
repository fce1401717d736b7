using UnityEngine;

/// <summary>
/// A block of the real board: a LogicBlock with a node in the board's view. Its sprite names its
/// colour and special ("Block3", "Line3_0", "Bomb2", "Rainbow", "Nut1"...), a time bomb shows its
/// countdown on the Count label, the Eye plays the virus's wink, and the node's Animation plays the
/// landing and eating animations. GameLogic places the node in its cell every frame.
/// </summary>
public class GameBlock : LogicBlock
{
    /// <summary>Seconds a push from a nearby blast lasts.</summary>
    const float ImpactDuration = 0.15f;

    public Transform m_blockTransform;
    public UISprite m_sprite;
    public UILabel m_countLabel;
    public Animation m_anim;
    public FramedSprite m_eyeAnim;
    public ParticleSystem m_particle;

    /// <summary>When the block last landed; 0 once it is eaten.</summary>
    public float m_dropDownStartTime;
    /// <summary>True once the block's eat added its score.</summary>
    public bool EatProgressAdded;
    public string EatAnimationName;
    public string EatEffectName;
    public string EatAudio;

    Vector2 m_impact;
    float m_impactStartTime;

    public GameBlock()
    {
        GameObject node = GameLogic.Singleton.CreateBlockNode();
        m_blockTransform = node.transform;
        m_sprite = node.GetComponent<UISprite>();
        m_anim = node.GetComponent<Animation>();
        m_countLabel = UIToolkits.FindComponent<UILabel>(m_blockTransform, "Count");
        m_eyeAnim = UIToolkits.FindComponent<FramedSprite>(m_blockTransform, "Eye");
        m_particle = UIToolkits.FindComponent<ParticleSystem>(m_blockTransform, "Particle");
    }

    /// <summary>The offset of a push from a nearby blast at the given time.</summary>
    public Vector2 GetImpactOffset(float now)
    {
        float t = now - m_impactStartTime;
        if (t < 0f || t > ImpactDuration)
        {
            return Vector2.zero;
        }
        return m_impact * Mathf.Sin(Mathf.PI * t / ImpactDuration);
    }

    /// <summary>Pushes the block away from a blast, after the delay.</summary>
    public void AddImpact(Vector2 impact, float delay)
    {
        m_impact = impact;
        m_impactStartTime = m_myArea.CurTime + delay;
    }

    /// <summary>A virus winks its eye.</summary>
    public void Wink()
    {
        m_eyeAnim.gameObject.SetActive(true);
        m_eyeAnim.prefix = "Eye";
        m_eyeAnim.defaultSprite = "Eye";
        m_eyeAnim.frameCount = 4;
        m_eyeAnim.frameRate = 10f;
        m_eyeAnim.bLoop = false;
        m_eyeAnim.ResetToBeginningPos();
    }

    public override void EnableAndPlayAnim(string animName)
    {
        if (m_anim != null && !string.IsNullOrEmpty(animName))
        {
            m_anim.Play(animName);
        }
    }

    public override void StopAnim()
    {
        if (m_anim != null)
        {
            m_anim.Stop();
        }
    }

    /// <summary>Shows the block's colour and special, and a time bomb's countdown.</summary>
    public override void RefreshBlockSprite()
    {
        m_myArea.RefreshCollectIndex(this);
        int c = (int)color;
        string name;
        switch (special)
        {
            case TSpecialBlock.Normal:
                name = "Block" + c;
                break;
            case TSpecialBlock.Nut:
                name = "Nut" + nutIndex;
                break;
            case TSpecialBlock.EatLineDir0:
                name = "Line" + c + "_0";
                break;
            case TSpecialBlock.EatLineDir1:
                name = "Line" + c + "_1";
                break;
            case TSpecialBlock.Rainbow:
            case TSpecialBlock.RandomBox:
            case TSpecialBlock.Bee:
            case TSpecialBlock.WenXiang:
            case TSpecialBlock.Virus:
                name = special.ToString();
                break;
            case TSpecialBlock.Syrup:
            case TSpecialBlock.FissionVirus:
            case TSpecialBlock.SuperVirus:
                name = special.ToString() + specialHitCount;
                break;
            default:
                name = special.ToString() + c;
                break;
        }
        m_sprite.spriteName = name;
        bool showCount = special == TSpecialBlock.TimeBomb;
        m_countLabel.gameObject.SetActive(showCount);
        if (showCount)
        {
            m_countLabel.text = TimeBombCountDown.ToString();
        }
    }

    public override void SetEatEffect(string effectName, string audioName = null, string animName = null)
    {
        EatEffectName = effectName;
        EatAudio = audioName;
        EatAnimationName = animName;
    }

    public override void SetDepth(int depth)
    {
        m_sprite.depth = depth;
    }

    public override void EmitAttachedParticle()
    {
        if (m_particle != null)
        {
            m_particle.gameObject.SetActive(true);
            m_particle.Play();
        }
    }

    public override void SetVisible(bool val)
    {
        m_blockTransform.gameObject.SetActive(val);
    }

    public override void ResetMove()
    {
        x_move = 0;
        y_move = 0;
    }

    public override void Reset()
    {
        base.Reset();
        EatProgressAdded = false;
        EatAnimationName = null;
        EatEffectName = null;
        EatAudio = null;
        m_dropDownStartTime = 0f;
        m_impact = Vector2.zero;
        m_blockTransform.localScale = Vector3.one;
        m_eyeAnim.gameObject.SetActive(false);
        StopAnim();
    }

    public override void Eat(float delay = 0.0f)
    {
        base.Eat(delay);
        m_dropDownStartTime = 0f;
    }
}
