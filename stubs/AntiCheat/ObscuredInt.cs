// Stand-in for the Anti-Cheat Toolkit's ObscuredInt (namespace CodeStage.AntiCheat.ObscuredTypes):
// an int kept masked in memory with a random key, converted to and from int implicitly.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Unlike the toolkit's type, this stub only masks the value with a key and does no cheat
    /// detection.
    /// </summary>
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private int m_key;
        private int m_hiddenValue;

        private ObscuredInt(int value)
        {
            m_key = Random.Shared.Next(1, int.MaxValue);
            m_hiddenValue = value ^ m_key;
        }

        private int Value
        {
            get { return m_hiddenValue ^ m_key; }
        }

        public static implicit operator ObscuredInt(int value)
        {
            return new ObscuredInt(value);
        }

        public static implicit operator int(ObscuredInt value)
        {
            return value.Value;
        }

        public bool Equals(ObscuredInt other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObscuredInt && Equals((ObscuredInt)obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
