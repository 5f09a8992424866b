using System;
using System.Collections.Generic;
using System.Text;

// Date helpers. Spans are absolute (the order of the two dates does not matter).
public static class XDateEx
{
	public static double GetHoursBetween(this DateTime a, DateTime b)
	{
		return Math.Abs((b - a).TotalHours);
	}

	// Whole seconds, at most int.MaxValue (a span from DateTime.MinValue is longer).
	public static int GetSecondsBetween(DateTime a, DateTime b)
	{
		return (int)Math.Min(Math.Abs((b - a).TotalSeconds), int.MaxValue);
	}

	// Calendar days from a's date to b's date.
	public static int GetDaysBetween(this DateTime a, DateTime b)
	{
		return Math.Abs((b.Date - a.Date).Days);
	}

	// 1 for Monday ... 7 for Sunday, as the config tables number week days.
	public static int GetWeekDay(this DateTime d)
	{
		return d.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)d.DayOfWeek;
	}

	// Today (server time) at hour:minute.
	public static DateTime GetSpecifiedHourTime(int hour, int minute)
	{
		return GlobalManager.serverTime.Date.AddHours(hour).AddMinutes(minute);
	}

	// Hours of the day as the server gives them, e.g. [9, 21] gives "09:00, 21:00".
	public static string FormatServerHours(this List<int> hours)
	{
		StringBuilder sb = new StringBuilder();
		foreach (int h in hours)
		{
			if (sb.Length > 0)
			{
				sb.Append(", ");
			}
			sb.Append(h.ToString("00")).Append(":00");
		}
		return sb.ToString();
	}
}
