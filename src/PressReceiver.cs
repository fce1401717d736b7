using System;
using UnityEngine;

/// <summary>
/// Sits on a node with a collider and runs OnPressFunc when the node is touched. A touch that
/// NGUI reports as a press and then a click runs it once.
/// </summary>
public class PressReceiver : MonoBehaviour
{
    public Action OnPressFunc;

    private bool m_pressed;

    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            m_pressed = true;
            Fire();
        }
    }

    void OnClick()
    {
        // A click without a press before it (a tap sent as a click alone) still counts.
        if (!m_pressed)
        {
            Fire();
        }
        m_pressed = false;
    }

    private void Fire()
    {
        if (OnPressFunc != null)
        {
            OnPressFunc();
        }
    }
}
