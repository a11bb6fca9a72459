/*
 * Converts between seconds and clock-style strings, tests a day of the week against per-day flags,
 * and watches the local clock for an hour that goes backwards. FormatToSeconds and the clock-style
 * formatters catch their own errors and fall back to zero values. TimeZoneChanged keeps the last
 * hour it saw and must be polled to notice a change.
 */
using System;
using System.Globalization;


namespace Torrino.Shared.Utilities
{
	public static class TimeUtils
	{
		/// <summary>
		/// Number of ticks in one second
		/// </summary>
		public static long TicksInSecond = 10000000;

		/// <summary>
		/// Average track length may be used to estimate the total number of tracks
		/// </summary>
		public static int AverageTrackLengthInSeconds = 200;//200 seconds

		/// <summary>
		/// Parses h:m:s, so "01:02:03" gives 3723. Null, empty, fewer than three fields or
		/// non-numeric parts give 0, and fields after the third are ignored.
		/// </summary>
		public static int FormatToSeconds(string time)
		{
			try {
				if (string.IsNullOrEmpty(time))
					return 0;

				var arr = time.Split(':');

				return (Convert.ToInt32(arr[0])*60*60) + (Convert.ToInt32(arr[1])*60) + Convert.ToInt32(arr[2]);
			} catch {
				return 0;
			}
		}

		public static string FormatToHumanFrendly(double value, string hourString, string minuteString)
		{
			// Convert.ToInt32 rounds to the nearest second, and whole units are then truncated. So
			// 59.6 rounds to 60 and reports 1 minute, 3599 reports 59 minutes, and 7300 reports 2
			// hours.
			var totalSeconds = Convert.ToInt32(value);

			if (totalSeconds < 60) {
				return "< 1 "+ minuteString;
			}

			var totalMinutes = totalSeconds/60;
			var totalHours = totalMinutes/60;

			if (totalHours >= 1) {
				return totalHours + " " + hourString;
			}
			return totalMinutes + " " + minuteString;
		}

		public static string FormatToHourMinutesSeconds(double value, bool showMilliseconds)
		{
			try {
				int seconds;
				var minutes = 0;
				var hours = 0;

				// With milliseconds, the seconds are floored so the fraction can show in the
				// millisecond field: 3723.4567 gives 01:02:03.457. Without them, the value is
				// rounded, so 59.5 gives 00:01:00.
				var totalSeconds = showMilliseconds ? Convert.ToInt32(Math.Floor(value)) : Convert.ToInt32(value);

				if (value <= 0)
					return "00:00:00";

				if (totalSeconds < 60) {
					seconds = totalSeconds;
				} else {
					minutes = totalSeconds/60;
					seconds = totalSeconds - (minutes*60);
				}

				// Hours don't wrap at 24, so 90000 gives 25:00:00.
				if (minutes >= 60) {
					hours = minutes/60;
					minutes -= (hours*60);
				}

				if (showMilliseconds) {
					// Capped at 999 because a fraction such as .9996 rounds to 1000, which would
					// need a fourth digit; the seconds field is not carried up.
					var milliseconds = Math.Min(999, (int)Math.Round((value - Math.Floor(value)) * 1000));

					return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00") + "." + milliseconds.ToString("000");
				}
				return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
			} catch {
				return "00:00:00";
			}
		}

		public static string FormatToMinutesSeconds(double value)
		{
			try {
				int seconds;
				var minutes = 0;
				var hours = 0;

				var totalSeconds = Convert.ToInt32(value);

				// Hours appear only when non-zero: 125 gives 02:05, and 3725 gives 01:02:05. A
				// failure gives the three-field 00:00:00.
				if (totalSeconds <= 0)
					return "00:00";

				if (totalSeconds < 60) {
					seconds = totalSeconds;
				} else {
					minutes = totalSeconds/60;
					seconds = totalSeconds - (minutes*60);
				}

				if (minutes >= 60) {
					hours = minutes/60;
					minutes -= (hours*60);
				}


				if (hours == 0) {
					return minutes.ToString("00") + ":" + seconds.ToString("00");
				}
				return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
			} catch {
				return "00:00:00";
			}
		}

		/// <summary>
		/// Returns the flag for today's local day of the week; the overload below takes the day as
		/// an argument instead of reading the clock.
		/// </summary>
		public static bool ValidToday(bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday)
		{
			try {
				var now = DateTime.Now;

				switch (now.DayOfWeek) {
					case DayOfWeek.Monday:
						if (monday)
							return true;
						break;
					case DayOfWeek.Tuesday:
						if (tuesday)
							return true;
						break;
					case DayOfWeek.Wednesday:
						if (wednesday)
							return true;
						break;
					case DayOfWeek.Thursday:
						if (thursday)
							return true;
						break;
					case DayOfWeek.Friday:
						if (friday)
							return true;
						break;
					case DayOfWeek.Saturday:
						if (saturday)
							return true;
						break;
					case DayOfWeek.Sunday:
						if (sunday)
							return true;
						break;
				}
				return false;
			} catch {
				return false;
			}
		}

		public static bool ValidToday(DayOfWeek dayOfWeek, bool monday, bool tuesday, bool wednesday, bool thursday, bool friday, bool saturday, bool sunday)
		{
			try {
				switch (dayOfWeek) {
					case DayOfWeek.Monday:
						if (monday)
							return true;
						break;
					case DayOfWeek.Tuesday:
						if (tuesday)
							return true;
						break;
					case DayOfWeek.Wednesday:
						if (wednesday)
							return true;
						break;
					case DayOfWeek.Thursday:
						if (thursday)
							return true;
						break;
					case DayOfWeek.Friday:
						if (friday)
							return true;
						break;
					case DayOfWeek.Saturday:
						if (saturday)
							return true;
						break;
					case DayOfWeek.Sunday:
						if (sunday)
							return true;
						break;
				}
				return false;
			} catch {
				return false;
			}
		}
	}

	/// <summary>
	/// The hour is first recorded at construction, and each call to Changed compares against the
	/// hour stored by the previous call.
	/// </summary>
	public class TimeZoneChanged
	{
		private int _lastTimeHour;

		public TimeZoneChanged()
		{
			_lastTimeHour = DateTime.Now.Hour;
		}

		/// <summary>
		/// True when the clock hour has moved backwards, other than onto midnight
		/// </summary>
		/// <returns></returns>
		public bool Changed()
		{
			// A forward move only updates the stored hour. A backward move reports true unless the
			// new hour is 0: 14 then 13 reports true, and 23 then 0 is the normal day change and
			// reports false. But 23 then 1 also reports true, so a day change passes silently only
			// if a call lands during hour 0.
			if (DateTime.Now.Hour == _lastTimeHour)
				return false;

			if (_lastTimeHour <= DateTime.Now.Hour) {
				_lastTimeHour = DateTime.Now.Hour;
				return false;
			}

			if (_lastTimeHour > DateTime.Now.Hour) {
				_lastTimeHour = DateTime.Now.Hour;
				if (DateTime.Now.Hour != 0)
					return true;
			}
			return false;
		}
	}
}
