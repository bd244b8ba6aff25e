/*
 * Drops the sub-second part of a TimeSpan, keeping days through seconds.
 */
using System;

public static class TimeExtensions
{
    public static TimeSpan StripMilliseconds(this TimeSpan time)
    {
        return new TimeSpan(time.Days, time.Hours, time.Minutes, time.Seconds);
    }
}
