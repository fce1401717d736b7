using System;

/// <summary>
/// A cell of the board: x is the column (0 on the left), y the row (0 at the top, growing
/// downward). Positions compare by value, so they serve in lists and as dictionary keys.
/// </summary>
public struct Position : IEquatable<Position>
{
    /// <summary>The position that names no cell.</summary>
    public static readonly Position UnAvailablePos = new Position(-1, -1);

    public int x;
    public int y;

    public Position(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    /// <summary>True when the position is on the board.</summary>
    public bool IsAvailable()
    {
        return x >= 0 && y >= 0 && x < GameLogic.BlockCountX && y < GameLogic.BlockCountY;
    }

    /// <summary>One number for the cell, used as a key: x * 100 + y.</summary>
    public int ToInt()
    {
        return ToInt(x, y);
    }

    public static int ToInt(int x, int y)
    {
        return x * 100 + y;
    }

    /// <summary>The position that ToInt turned into the given number.</summary>
    public static Position CreatePosition(int value)
    {
        return new Position(value / 100, value % 100);
    }

    public bool Equals(Position other)
    {
        return x == other.x && y == other.y;
    }

    public override bool Equals(object obj)
    {
        return obj is Position && Equals((Position)obj);
    }

    public override int GetHashCode()
    {
        return ToInt();
    }

    public static bool operator ==(Position a, Position b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Position a, Position b)
    {
        return !(a == b);
    }

    public override string ToString()
    {
        return "(" + x + "," + y + ")";
    }
}
