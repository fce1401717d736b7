/*
 * Animates the sibling UISprite by swapping its sprite name at frameRate, either looping or as a
 * one-shot run. Each instance starts from a random frame offset, and ResetToBeginningPos restarts
 * a one-shot run.
 */
using UnityEngine;
using System;

public class FramedSprite : MonoBehaviour
{
	public string defaultSprite;
    public bool bLoop = true;
    public string prefix;
    public int frameCount;
    public float frameRate;
    public bool isPlaying;
    UISprite m_sprite;
    float m_lastFrameTime;

    int curFrame;
    int randFrameStart;

    void Start()
    {
        m_sprite = GetComponent<UISprite>();
        m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
        randFrameStart = UnityEngine.Random.Range(0, 8);//不然一开始所有蜜蜂都同步了
    }
    
    public void ResetToBeginningPos()
    {
        isPlaying = true;
        curFrame = 0;
    }

    void Update()
    {
        if (!bLoop)
        {
            if (curFrame + 1 >= frameCount)
            {
                isPlaying = false;
				m_sprite.spriteName = defaultSprite;
                return;
            }
        }
        if (Timer.GetSysTimeSinceStartUp() - m_lastFrameTime > (1.0f / frameRate))
        {
            m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
            curFrame++;
            // Frame names are 1-based: with frameCount 4, randFrameStart 2 and curFrame 5, index
            // is 7 % 4 = 3 and the name is prefix + 4. In loop mode a frameCount of 0 makes this
            // modulo throw.
            int index = (curFrame + randFrameStart) % frameCount;
            m_sprite.spriteName = prefix + (index + 1);
        }
    }

}
