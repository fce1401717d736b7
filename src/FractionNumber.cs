using UnityEngine;

/// <summary>
/// Draws a fraction such as "12/30" on a UI node. The numerator's digits use the sprites named
/// NumeratorSurName + digit (a red or green set, for example); the text is written to the UILabel on
/// the same node when there is one.
/// </summary>
public class FractionNumber : MonoBehaviour
{
    public string NumeratorSurName = "Num";

    protected int m_numerator;
    protected int m_denominator;

    public void SetNumber(int numerator, int denominator)
    {
        m_numerator = numerator;
        m_denominator = denominator;
        Draw();
    }

    protected virtual void Draw()
    {
        UILabel label = GetComponent<UILabel>();
        if (label != null)
        {
            label.text = m_numerator + "/" + m_denominator;
        }
    }
}
