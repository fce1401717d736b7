/*
 * Draws an in-game vertical leaderboard in which each entry sits at a height proportional to its
 * score, measured from the local player's score so the player stays at y = 0. Init copies the rank
 * list into m_rankDatas, clones the crown template once per entry, builds ruler ticks across the
 * score range, positions everything and assigns widget depths. OnChangeProgress adds points to the
 * player's entry, swaps it upward past each entry it reaches, then repositions items and ticks.
 * Item transforms stay at fixed indices; only the data moves between them, and m_myRankIndex
 * tracks the player's slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIGameHeadRank : UIWindow
{
    private struct Ruler
    {
        public Transform trans;
        public float score;
    }

    private Transform m_rankCrown;
    /// <summary>
    /// Built as new objects from RankManager's list, so score changes made here do not write back
    /// into that list; index i is rank i + 1.
    /// </summary>
    private CloudChallenge[] m_rankDatas;
    private UIPanel m_rankPanel;
    private UIPanel m_rankBottomPanel;
    /// <summary>
    /// One clone of m_rankCrown per entry of m_rankDatas, with matching indices.
    /// </summary>
    private List<Transform> m_rankItems = new List<Transform>();
    private List<Ruler> m_rulers = new List<Ruler>();
    /// <summary>
    /// Zero-based slot of the local player in both m_rankDatas and m_rankItems.
    /// </summary>
    private int m_myRankIndex;
    private int m_maxScore;
    private int m_minScore;
    private readonly float SCORE_HEIGHT = 0.003f; //-> 一分对应的高度
    /// <summary>
    /// Points between neighbouring ruler ticks; at SCORE_HEIGHT that is 15 local units.
    /// </summary>
    private readonly float SCORE_RULER = 5000.0f;
    private readonly int BIG_RULER = 20;
    private readonly float MY_RANK_SCALE = 1.2f;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }
    public override void OnCreate()
    {
        m_rankCrown = GetChildComponent<Transform>("RankCrown");
        m_rankPanel = GetChildComponent<UIPanel>("RankPanel");
        m_rankBottomPanel = GetChildComponent<UIPanel>("RankBottomPanel");
    }

    /// <summary>
    /// Order matters: InitRuler needs the min and max scores from InitRank, and RefreshItemOffset
    /// and InitItemDepth need m_rankItems filled. InitRank clears m_rankItems without destroying
    /// its objects and InitRuler appends to m_rulers, so Release should run before a second Init.
    /// </summary>
    public void Init()
    {
        InitRank();
        InitRuler();

        List<CloudChallenge> rankList = RankManager.Singleton.GetRankList();
        // With an empty list the crown is hidden; otherwise it shows slot 0's data and is never
        // reparented.
        if (rankList.Count > 0)
        {
            RefreshItem(m_rankCrown, true, 0);
        }
        else
        {
            m_rankCrown.gameObject.SetActive(false);
        }

        RefreshItemOffset();
        InitItemDepth();
    }

    /// <summary>
    /// Destroys only the clones; the crown and the Big and Small ruler templates stay for the next
    /// Init.
    /// </summary>
    public void Release()
    {
        for (int i = 0; i < m_rankItems.Count; ++i)
        {
            Destroy(m_rankItems[i].gameObject);
        }
        for (int i = 0; i < m_rulers.Count; ++i)
        {
            Destroy(m_rulers[i].trans.gameObject);
        }
        m_rankItems.Clear();
        m_rulers.Clear();
        m_rankDatas = null;
    }

    public void InitRank()
    {
        m_rankItems.Clear();

        List<CloudChallenge> rankList = RankManager.Singleton.GetRankList();
        // MyRank is one-based; 0 means the player is not on the list.
        m_myRankIndex = RankManager.Singleton.MyRank - 1;
        if (RankManager.Singleton.MyRank == 0)
        {
            // An unranked player gets an extra last entry with score 0, built from the local
            // user's head and display name, so there is a slot to climb from.
            m_rankDatas = new CloudChallenge[rankList.Count + 1];
            CloudChallenge challenge = new CloudChallenge();
            challenge.ChallengeScore = 0;
            challenge.HeadUrl = LocalUser.Current.LocalHead;
            challenge.ChallengeName = LocalUser.Current.GetDisplayName();
            m_rankDatas[rankList.Count] = challenge;
            m_myRankIndex = rankList.Count;
        }
        else
        {
            m_rankDatas = new CloudChallenge[rankList.Count];
        }

        for (int i = 0; i < rankList.Count; i++)
        {
            CloudChallenge challenge = new CloudChallenge();
            // Only the remainder modulo 10000000 is kept, e.g. 12345678 becomes 2345678.
            challenge.ChallengeScore = rankList[i].ChallengeScore % 10000000;
            challenge.ChallengeName = rankList[i].ChallengeName;
            challenge.HeadUrl = rankList[i].HeadUrl;
            m_rankDatas[i] = challenge;
        }

        for (int i = 0; i < m_rankDatas.Length; i++)
        {
            // Each clone starts at the panel origin; RefreshItemOffset sets its real height later.
            Transform trans = GameObject.Instantiate(m_rankCrown.gameObject).transform;
            trans.parent = m_rankPanel.transform;
            trans.localScale = Vector3.one;
            trans.localPosition = Vector3.zero;
            m_rankItems.Add(trans);
        }

        // RefreshItem also reparents each clone by where it stands relative to m_myRankIndex.
        for (int i = 0; i < m_rankDatas.Length; i++)
        {
            RefreshItem(m_rankItems[i], false, i);
        }
        // The start value exceeds any score left after the modulo above, so the first entry
        // replaces it; with no entries, min stays 100000000 and max stays 0.
        m_minScore = 100000000;
        m_maxScore = 0;
        for (int i = 0; i < m_rankDatas.Length; i++)
        {
            int score = m_rankDatas[i].ChallengeScore;
            if (score < m_minScore)
            {
                m_minScore = score;
            }
            if (score > m_maxScore)
            {
                m_maxScore = score;
            }
        }
    }

    private void InitRuler()
    {
        Transform bigRuler = m_rankPanel.transform.Find("Ruler/Big");
        Transform smallRuler = m_rankPanel.transform.Find("Ruler/Small");
        // The panel's view height is converted into points, and half of it is added on each side
        // of the score range.
        int viewHeight = (int)(m_rankPanel.GetViewSize().y / SCORE_HEIGHT);
        // The rounding below snaps the ends to multiples of SCORE_RULER points, so every tick
        // lands on a multiple of 5000 and every 20th on a multiple of 100000.
        int rulerStep = (int)SCORE_RULER;
        // Example: a 600-unit view gives viewHeight 200000; with minScore 12345, min = -87655,
        // which truncates toward zero to -85000 and then drops by 5000 to -90000.
        int min = m_minScore - viewHeight / 2;
        min = min / rulerStep * rulerStep - rulerStep;
        // With maxScore 50000, max = 150000, stays 150000 after rounding, then gains 5000 plus
        // 200000 to reach 355000, so the loop makes 90 ticks.
        int max = m_maxScore + viewHeight / 2;
        max = max / rulerStep * rulerStep + rulerStep + 200000;
        // Ticks are spaced SCORE_RULER apart starting at min, which lines up with 5000.
        for (int i = min; i <= max; i += (int)SCORE_RULER)
        {
            GameObject go;
            // Scores divisible by 100000, including 0, use the Big template.
            if (i % ((int)SCORE_RULER * BIG_RULER) == 0)
            {
                go = GameObject.Instantiate(bigRuler.gameObject);
            }
            else
            {
                go = GameObject.Instantiate(smallRuler.gameObject);
            }
            // Clones share the templates' parent and start at the Big template's position; their y
            // is set in RefreshItemOffset.
            go.transform.parent = bigRuler.parent;
            go.transform.localPosition = bigRuler.transform.localPosition;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            Ruler ruler = new Ruler();
            ruler.trans = go.transform;
            ruler.score = i;
            m_rulers.Add(ruler);
        }
    }

    public void RefreshItem(Transform trans, bool isCrown, int index)
    {
        // Crown calls skip reparenting; MyRankBg is shown only for the player's slot, so the crown
        // shows it too when the player is first.
        if (!isCrown)
        {
            RefreshParent(trans, index);
        }

        NumberDrawer rankNum = trans.FindChild<NumberDrawer>("RankNum");
        NumberDrawer scoreNum = trans.FindChild<NumberDrawer>("ScoreNum");
        Transform crown = trans.Find("Crown");
        SocialHeadTexture head = trans.FindChild<SocialHeadTexture>("SocialHead");
        Transform myRank = trans.Find("MyRankBg");
        myRank.gameObject.SetActive(index == m_myRankIndex);
        rankNum.gameObject.SetActive(!isCrown);
        crown.gameObject.SetActive(isCrown);

        // The one-based rank, score and head all come from index, so a slot shows whichever entry
        // currently occupies it.
        rankNum.SetNumberRapid(index + 1);
        scoreNum.SetNumberRapid(m_rankDatas[index].ChallengeScore);
        head.TryDisplayHead(m_rankDatas[index].HeadUrl);
    }

    /// <summary>
    /// Entries at or above the player go on the main panel, the player's own is enlarged by
    /// MY_RANK_SCALE, and lower entries go on the bottom panel. Other entries' scale is reset only
    /// when the parent actually changes.
    /// </summary>
    private void RefreshParent(Transform trans, int index)
    {
        if (index < m_myRankIndex)
        {
            if (trans.parent != m_rankPanel.transform)
            {
                trans.parent = m_rankPanel.transform;
                trans.localScale = Vector3.one;
            }
        }
        else if (index == m_myRankIndex)
        {
            if (trans.parent != m_rankPanel.transform)
            {
                trans.parent = m_rankPanel.transform;
            }
            trans.localScale = Vector3.one * MY_RANK_SCALE;
        }
        else
        {
            if (trans.parent != m_rankBottomPanel.transform)
            {
                trans.parent = m_rankBottomPanel.transform;
                trans.localScale = Vector3.one;
            }
        }
    }

    private void RefreshItemOffset()
    {
        // Example: an entry at 30000 with the player at 20000 sits at (30000 - 20000) * 0.003 = 30
        // units above the player's item.
        float offset = GetOffset(m_myRankIndex);
        for (int i = 0; i < m_rankItems.Count; i++)
        {
            float y = GetOffset(i);
            m_rankItems[i].LocalPositionY(y - offset);
            RefreshParent(m_rankItems[i], i);
            // Turning each item off and on makes Unity run its disable and enable handlers again
            // after the reparenting.
            m_rankItems[i].gameObject.SetActive(false);
            m_rankItems[i].gameObject.SetActive(true);
        }
        for (int i = 0; i < m_rulers.Count; i++)
        {
            float y = 0.0f;
            // Ticks use the same scale and offset as items, so the tick for score s lines up with
            // any entry scoring s.
            y = m_rulers[i].score * SCORE_HEIGHT;
            m_rulers[i].trans.LocalPositionY(y - offset);
        }
    }

    private void InitItemDepth()
    {
        // Runs once at Init; depths follow slot indices, and because OnChangeProgress moves data
        // rather than transforms, they need no later update.
        for (int i = 0; i < m_rankItems.Count; i++)
        {
            InitItemComponentDepth(m_rankItems[i], i);
        }
    }

    private void InitItemComponentDepth(Transform trans, int index)
    {
        int i;
        for (i = 0; i < trans.childCount; i++)
        {
            InitItemComponentDepth(trans.GetChild(i), index);
        }

        // Only UISprite and UITexture widgets are renumbered, with the sprite checked first;
        // children are handled before their parent.
        UIWidget widget = trans.GetComponent<UISprite>();
        if (widget == null)
        {
            widget = trans.GetComponent<UITexture>();
        }
        if (widget != null)
        {
            // Keeps the last digit of the template depth and shifts it into a band of ten per
            // slot, e.g. slot 3 turns depth 2 into 32, so within a panel later slots draw over
            // earlier ones and each item's internal order is kept.
            int d = widget.depth % 10;
            int newD = index * 10 + d;
            if (newD != d)
            {
                widget.depth = newD;
            }
        }
    }

    private float GetOffset(int index)
    {
        // Converts a score to local height, e.g. 20000 points gives 60 units.
        return m_rankDatas[index].ChallengeScore * SCORE_HEIGHT;
    }

    //->排名超越后续玩家
    public void OnChangeProgress(int change)
    {
        // Only upward moves are handled: a negative change lowers the score, but the loop below
        // never moves the player down.
        m_rankDatas[m_myRankIndex].ChallengeScore += change;
        // Ties count as overtaking because of >=. Each swap puts the overtaken entry in the
        // player's old slot and redraws that slot before the index drops; RefreshItemOffset at the
        // end reparents every slot against the final index.
        while (m_myRankIndex > 0 && m_rankDatas[m_myRankIndex].ChallengeScore >= m_rankDatas[m_myRankIndex - 1].ChallengeScore)
        {
            CloudChallenge temp = m_rankDatas[m_myRankIndex];
            m_rankDatas[m_myRankIndex] = m_rankDatas[m_myRankIndex - 1];
            m_rankDatas[m_myRankIndex - 1] = temp;
            RefreshItem(m_rankItems[m_myRankIndex], false, m_myRankIndex);

            m_myRankIndex--;
        }
        RefreshItem(m_rankItems[m_myRankIndex], false, m_myRankIndex);
        // The crown mirrors slot 0, so it is redrawn only when the player reaches first place.
        if (m_myRankIndex == 0)
        {
            RefreshItem(m_rankCrown, true, 0);
        }
        RefreshItemOffset();
    }
}
