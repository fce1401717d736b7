using UnityEngine;

/// <summary>
/// The white flash over the screen when a blocker opens. It sits on the root of the UIFlash view,
/// which the map creates as a plain window each time; the flash fades out and the view is removed.
/// </summary>
public class UIFlash : MonoBehaviour
{
    public float FlashTime = 0.5f;

    float m_endTime = -1f;

    void OnEnable()
    {
        m_endTime = Timer.GetSysTimeSinceStartUp() + FlashTime;
    }

    void Update()
    {
        if (m_endTime >= 0f && Timer.GetSysTimeSinceStartUp() >= m_endTime)
        {
            m_endTime = -1f;
            Destroy(gameObject);
        }
    }
}
