/// <summary>
/// A random number generator that gives the same numbers for the same seed on every device, so
/// that players who share a seed (a challenge room on a day) get the same draws.
/// </summary>
public class MyRandom
{
    private uint m_state;

    public MyRandom(int seed)
    {
        m_state = (uint)seed ^ 0x9E3779B9u;
        if (m_state == 0)
        {
            m_state = 1;
        }
    }

    /// <summary>A number from min (included) to max (excluded); min when the range is empty.</summary>
    public int Next(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        // xorshift32
        m_state ^= m_state << 13;
        m_state ^= m_state >> 17;
        m_state ^= m_state << 5;
        return min + (int)(m_state % (uint)(max - min));
    }
}
