using System;
using System.Text;

/// <summary>
/// Text helpers: countdowns and numbers written in Chinese.
/// </summary>
public static class StringHelper
{
    private static readonly string[] s_chineseDigits = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
    private static readonly string[] s_chineseUnits = { "", "十", "百", "千" };

    /// <summary>A remaining time in Chinese: days, hours and minutes, "1分" under a minute, empty when none is left.</summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        if (span.Days > 0)
        {
            return span.Days + "天" + span.Hours + "小时" + span.Minutes + "分";
        }
        if (span.Hours > 0)
        {
            return span.Hours + "小时" + span.Minutes + "分";
        }
        if (span.Minutes > 0)
        {
            return span.Minutes + "分";
        }
        if (span.Seconds > 0)
        {
            return "1分";
        }
        return string.Empty;
    }

    /// <summary>
    /// The time from now to end as "hh:mm:ss" (hours counted past 24). remainSeconds is the whole
    /// seconds left, rounded up, and 0 once end is reached; running is true while time is left.
    /// </summary>
    public static string GetTimeCountDownString(DateTime now, DateTime end, out long remainSeconds, out bool running)
    {
        remainSeconds = Math.Max(0L, (long)Math.Ceiling((end - now).TotalSeconds));
        running = remainSeconds > 0;
        return FormatSeconds(remainSeconds, false);
    }

    /// <summary>
    /// The time left of the day's challenge, which ends at midnight server time: "hh:mm:ss", or
    /// "mm:ss" in its last hour, when isShort is true.
    /// </summary>
    public static string GetTimeCountDownString(out long remainSeconds, out bool isShort)
    {
        var now = GlobalVars.ServerTime;
        remainSeconds = Math.Max(0L, (long)Math.Ceiling((now.Date.AddDays(1) - now).TotalSeconds));
        isShort = remainSeconds < 3600;
        return FormatSeconds(remainSeconds, isShort);
    }

    /// <summary>A number of seconds as "mm:ss", or "hh:mm:ss" from an hour on; none left gives "00:00".</summary>
    public static string GetTimeCountDownString(int seconds)
    {
        long left = Math.Max(0, seconds);
        return FormatSeconds(left, left < 3600);
    }

    static string FormatSeconds(long seconds, bool withoutHours)
    {
        long hours = seconds / 3600;
        long minutes = seconds / 60 % 60;
        long secs = seconds % 60;
        if (withoutHours)
        {
            return string.Format("{0:D2}:{1:D2}", minutes, secs);
        }
        return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, secs);
    }

    /// <summary>A number from 0 to 9999 in Chinese numerals, e.g. 12 is "十二" and 105 is "一百零五".</summary>
    public static string GetChineseNumber(int number)
    {
        if (number == 0)
        {
            return s_chineseDigits[0];
        }
        var digits = number.ToString();
        var result = new StringBuilder();
        bool pendingZero = false;
        for (int i = 0; i < digits.Length; i++)
        {
            int digit = digits[i] - '0';
            int unit = digits.Length - 1 - i;
            if (digit == 0)
            {
                pendingZero = result.Length > 0;
                continue;
            }
            if (pendingZero)
            {
                result.Append(s_chineseDigits[0]);
                pendingZero = false;
            }
            // 10 to 19 are read without the leading one: 十, 十一 ...
            if (!(digit == 1 && unit == 1 && result.Length == 0))
            {
                result.Append(s_chineseDigits[digit]);
            }
            result.Append(s_chineseUnits[unit % 4]);
        }
        return result.ToString();
    }
}

namespace BaseTools.Tools
{
}

namespace GameHelper.DesignPattern.Singleton
{
}
