/*
 * Holds the logical state of one board block: its grid position, color, special type, lifecycle
 * state, and counters for drops, eats and hits. Changes to the state go through CurState, and a
 * switch to Moving writes into the owning GameArea's grid at x,y. Eat moves a block into Eating,
 * updates the area's per-special or per-color counters and its dropping and eating totals, then
 * sets when the eat starts. Copy takes over most fields from another block, and Reset returns most
 * fields to their defaults.
 */
using UnityEngine;


public class LogicBlock
{
    public HitType			hitBy;
	public GameArea			m_myArea						= null;
	protected TBlockColor	m_color							= TBlockColor.None;
	public int				x								= 0;
	public int				y								= 0;
	protected BlockState	m_curState						= BlockState.Normal;//当前块的状态
	public int				specialHitCount					= 0;
    public int              CollectIndex                    = -1;
    public int              WaitingStep                     = 0;
    public float            m_eatStartTime                  = 0;
	public bool				m_bEatByGenSpecial				= false;//是否是被 新生成的特殊块碰消的
	public bool				HasBeenHit						= false;//是否已经被某个特殊消除影响过一次
	public bool				IsRealEat						= false;

	public TSpecialBlock	special							= TSpecialBlock.Normal;// 特殊块的类型
	public TSpecialBlock	saveSpecial						= TSpecialBlock.Normal;// 保存需要转为棋子的特殊块类型，譬如 一个特殊方块，本身是特殊块，此外自身被下落的特殊块碰到会生成新的特殊块，那么解锁了之后就要
	public TBlockColor		saveColor						= TBlockColor.None;			// 保存需要转为棋子的颜色
	public int				saveSpecialHitCount				= 0;//若自身是特殊，被碰撞后自身又生成一个新的特殊块，需要记录，解锁之后，还原去开始的颜色，被碰消的次数要记录进去

	//角色相关
	public float			EatDuration						= 0.0f;//块以自由落体方式被消除时需要等待的时间

	//时间炸弹相关
	public int				TimeBombCountDown				= 0;

	//除了消除的块做下落，角色被消除做下落
	public Position			droppingFrom;
	public float			DropingStartTime				= 0;

	public int x_move = 0;
	public int y_move = 0;

    /// <summary>
    /// 运动相关
    /// </summary>
    public bool HasBeenCollected = false; //表示这个块是否已经被收集 相当于移除了
    public bool IndirectionEat = false; //间接方式Eat 如果是间接方式Eat  列消  行消 或者掷地雷之后  爆变成特殊块 一个消除事件过了之后才会进行消除

    public int nutIndex = 0; //此块属于哪个棋子计数

    public Position eatLinePos;//comboEffect路径

    public BlockState CurState
	{
		get
		{
			return m_curState;
		}
		set
		{
			// The condition is true only for Moving, which resets noActionStep on this block's
			// cell, so m_myArea, x and y must already be valid.
			if( value != BlockState.Normal && value == BlockState.Moving )
			{
				m_myArea.m_gridDatas[x,y].noActionStep = 0;
			}

			m_curState = value;
		}
	}

	public TBlockColor color
	{
		get
		{
			return m_color;
		}
		set
		{
			m_color = value;
		}
	}

	public int hittingCount = 0;
	public bool IsJetBlock = false;

	public virtual void EnableAndPlayAnim( string animName ){}
	public virtual void RefreshBlockSprite(){}
	public virtual void SetEatEffect( string effectName, string audioName = null, string animName = null ){}
	public virtual void SetDepth( int depth ){}
	public virtual void EmitAttachedParticle(){}
	public virtual void SetVisible( bool val ){}
	public virtual void ResetMove(){}
	public virtual void StopAnim(){}

	/// <summary>
	/// Assigns m_curState directly, so copying a Moving state does not touch the grid; position,
	/// m_myArea, hitBy, hittingCount, HasBeenCollected and eatLinePos are not copied.
	/// </summary>
	public void Copy( LogicBlock block )
	{
		m_color				= block.m_color;
		m_curState			= block.m_curState;
		specialHitCount		= block.specialHitCount;
		WaitingStep			= block.WaitingStep;
		m_eatStartTime		= block.m_eatStartTime;
		m_bEatByGenSpecial	= block.m_bEatByGenSpecial;
		HasBeenHit			= block.HasBeenHit;
		special				= block.special;
		saveSpecial			= block.saveSpecial;
		saveColor				= block.saveColor;
		EatDuration			= block.EatDuration;
		TimeBombCountDown	= block.TimeBombCountDown;
		droppingFrom		= block.droppingFrom;
		DropingStartTime	= block.DropingStartTime;
		x_move				= block.x_move;
		y_move				= block.y_move;
        IndirectionEat      = block.IndirectionEat;
        nutIndex = block.nutIndex;
        specialHitCount = block.specialHitCount;
        saveSpecialHitCount = block.saveSpecialHitCount;
        IsRealEat = block.IsRealEat;
        CollectIndex = block.CollectIndex;
		IsJetBlock			= block.IsJetBlock;
    }

	public void InitLockState( int flag )
	{
		// Bit test on the grid flags: a cell whose flags include the Cage bit locks a block in any
		// state except Eating.
		if ((flag & (int)GridFlag.Cage) > 0 && CurState != BlockState.Eating)
		{
			CurState = BlockState.Locked;
		}
	}

	public bool IsEating()
	{
		return CurState == BlockState.Eating;
	}

	public bool IsDroping()
	{
		return CurState == BlockState.Moving || CurState == BlockState.MovingEnd;
	}

	public bool IsDropDownAble()
	{
		return CurState == BlockState.Normal || CurState == BlockState.MovingEnd;
	}

	public bool SelectAble()
	{
		// Only a block in Normal state can be selected, and the three virus kinds never can.
		if( CurState != BlockState.Normal || special == TSpecialBlock.Virus || special == TSpecialBlock.FissionVirus || special == TSpecialBlock.SuperVirus ){
			return false;
		}
		return true;
	}

	

	/// <summary>
	/// Sets the state through CurState, and Normal does not touch the grid; droppingFrom,
	/// DropingStartTime, EatDuration, saveSpecialHitCount and CollectIndex are kept.
	/// </summary>
	public virtual void Reset(){
		specialHitCount			= 0;
		WaitingStep				= 0;
		m_bEatByGenSpecial		= false;
		HasBeenHit				= false;
        IndirectionEat          = false;
		special					= TSpecialBlock.Normal;
		CurState				= BlockState.Normal;
		saveSpecial				= TSpecialBlock.Normal;
		saveColor				= TBlockColor.None;
		color					= TBlockColor.None;
		m_eatStartTime			= 0;
		hitBy                   = HitType.None;
        nutIndex = 0;
		TimeBombCountDown		= 0;
		IsRealEat				= false;
		HasBeenCollected		= false;
		x_move					= 0;
		y_move					= 0;
		x						= 0;
		y						= 0;
		hittingCount = 0;
		IsJetBlock = false;
	}

	public virtual void Eat( float delay = 0.0f )
	{
		// A repeat Eat never counts twice; it can only move the start earlier, e.g. start 5.0,
		// CurTime 3 and delay 1 gives 4, while delay 3 leaves 5.
		if( CurState == BlockState.Eating ){
			if( m_eatStartTime > m_myArea.CurTime + delay ){
				m_eatStartTime = m_myArea.CurTime + delay;
			}
			return;
		}

        // Locked blocks, and specials whose config has changeSkin set, skip the counters; the
        // check looks up a counter even for Normal.
        if (CurState != BlockState.Locked && !m_myArea.GetSpecialCounter(special).config.changeSkin)
		{
            if (special != TSpecialBlock.Normal)
            {
                // nutIndex selects which nut tally to lower; values other than 1 or 2 lower
                // neither, but the shared counts below still change.
                if (special == TSpecialBlock.Nut)
                {
                    if (nutIndex == 1)
                    {
                        m_myArea.GetSpecialCounter(special).nut1--;
                    }
                    else if (nutIndex == 2)
                    {
                        m_myArea.GetSpecialCounter(special).nut2--;
                    }
                }
                m_myArea.GetSpecialCounter(special).currentCount--;
                m_myArea.GetSpecialCounter(special).dropDownCount--;
                m_myArea.GetSpecialCounter(special).destoryCount++;
            }
			else
			{
				// Plain blocks are tallied by color instead of by special type.
				m_myArea.GetGameCounter( color ).currentCount--;
				m_myArea.GetGameCounter( color ).totalDestoryCount++;
			}
		}

		// Checked before the state changes to Eating, which would otherwise hide that the block
		// was still counted as dropping.
		if( IsDroping() )
		{
			--m_myArea.DropingBlockCount;
		}
		CurState							= BlockState.Eating;
		m_myArea.EatingBlockCount++;
		// The area uses this time to decide when the eat begins; a delay of zero means now.
		m_eatStartTime						= m_myArea.CurTime + delay;
	}
	
}
