using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Conversions and small helpers used across the game as extension methods.
/// </summary>
public static class TypeExtend
{
    /// <summary>The integer in a string, or 0 when it holds none.</summary>
    public static int ToInt(this string s)
    {
        int value;
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        float f;
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? (int)f : 0;
    }

    public static int ToInt(this Enum e)
    {
        return Convert.ToInt32(e);
    }

    public static int ToInt(this int i)
    {
        return i;
    }

    public static float ToSingle(this string s)
    {
        float value;
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
    }

    /// <summary>The week of the year that the date falls in, weeks starting on Monday.</summary>
    public static int WeekOfYear(DateTime date)
    {
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }

    public static void LocalPositionX(this Component c, float x)
    {
        c.transform.localPosition = new Vector3(x, c.transform.localPosition.y, c.transform.localPosition.z);
    }

    public static void LocalPositionY(this Component c, float y)
    {
        c.transform.localPosition = new Vector3(c.transform.localPosition.x, y, c.transform.localPosition.z);
    }

    public static void LocalPositionX(this GameObject go, float x)
    {
        go.transform.LocalPositionX(x);
    }

    public static void LocalScaleX(this Component c, float x)
    {
        c.transform.localScale = new Vector3(x, c.transform.localScale.y, c.transform.localScale.z);
    }
}
