/*
 * Reads typed text as either a clock time for an alarm or a countdown in seconds, and formats
 * durations, time left and alarm moments as Japanese labels. It also finds an alarm's next
 * occurrence under a repeat rule. Parse tries the clock form first, then a bare number of minutes,
 * then hours, minutes and seconds. NextAlarm and Fits share the repeat names that RepeatText turns
 * into labels.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace NekoAlarm
{
    static class Logic
    {
        // Numbers are capped at five digits, so no typed amount overflows the seconds.
        static readonly Regex Minutes = new Regex("^([0-9]{1,5})$");
        /// <summary>
        /// Hours (optionally with 半 for another 30 minutes), minutes and seconds are each optional
        /// but must come in that order. The empty string also matches and totals zero.
        /// </summary>
        static readonly Regex Duration = new Regex("^(?:([0-9]{1,5})時間(半)?)?(?:([0-9]{1,5})分)?(?:([0-9]{1,5})秒)?$");
        /// <summary>
        /// Either H:MM with exactly two minute digits, or H時 followed by nothing, M分 or 半.
        /// </summary>
        static readonly Regex Clock = new Regex("^([0-9]{1,2})(?::([0-9]{2})|時(?:([0-9]{1,2})分|(半))?)$");

        public static bool Parse(string text, out bool alarm, out int sec, out int h, out int mi)
        {
            alarm = false; sec = h = mi = 0;
            // The compatibility form turns full-width digits, colon and space into plain ones.
            var t = new string(text.Normalize(NormalizationForm.FormKC).Where(c => !char.IsWhiteSpace(c)).ToArray());
            Match m;
            // Text of clock shape returns here even when out of range, so "25:00" is refused
            // without trying the countdown forms, with h and mi still set.
            if ((m = Clock.Match(t)).Success)
            {
                h = Num(m.Groups[1]);
                // At most one of groups 2 and 3 matches, so the sum is that minute value or 0. For
                // example, "19時半" gives 19 and 30, and "19時" gives 19 and 0.
                mi = m.Groups[4].Success ? 30 : Num(m.Groups[2]) + Num(m.Groups[3]);
                alarm = h <= 23 && mi <= 59;
                return alarm;
            }
            // A bare number counts minutes: "3" gives 180.
            if ((m = Minutes.Match(t)).Success) sec = Num(m.Groups[1]) * 60;
            else if ((m = Duration.Match(t)).Success)
                sec = Num(m.Groups[1]) * 3600 + (m.Groups[2].Success ? 1800 : 0) + Num(m.Groups[3]) * 60 + Num(m.Groups[4]);
            // Zero totals, as from "0", "0分" or empty text, are refused.
            return sec > 0;
        }

        static int Num(Group g) { return g.Success ? int.Parse(g.Value) : 0; }

        public static string Dur(int sec)
        {
            // A unit appears only when it is non-zero: 5400 gives 1時間30分, and 3661 gives 1時間1分1秒.
            return (sec >= 3600 ? sec / 3600 + "時間" : "") + (sec / 60 % 60 > 0 ? sec / 60 % 60 + "分" : "")
                + (sec % 60 > 0 ? sec % 60 + "秒" : "");
        }

        public static string Left(int sec)
        {
            if (sec <= 0) return "0:00";
            // Under an hour the minutes are unpadded (245 gives 4:05). From an hour on the format
            // is h:mm:ss (3723 gives 1:02:03).
            return sec >= 3600 ? string.Format("{0}:{1:00}:{2:00}", sec / 3600, sec / 60 % 60, sec % 60)
                               : string.Format("{0}:{1:00}", sec / 60, sec % 60);
        }

        public static string When(DateTime t, DateTime now)
        {
            // DayOfWeek counts from Sunday as 0, matching the order of the weekday characters.
            var day = t.Date == now.Date ? "今日" : t.Date == now.Date.AddDays(1) ? "明日"
                : t.Month + "/" + t.Day + "(" + "日月火水木金土"[(int)t.DayOfWeek] + ")";
            return day + " " + t.ToString("H:mm");
        }

        public static DateTime NextAlarm(DateTime now, int h, int mi, string rep)
        {
            // Starts from today at h:mi. A time equal to now counts as passed and moves a day on,
            // and then days are skipped until the rule fits. From Friday 8:00, a 7:30 "weekday"
            // alarm tries Saturday and Sunday and lands on Monday.
            var t = now.Date.AddHours(h).AddMinutes(mi);
            if (t <= now) t = t.AddDays(1);
            while (!Fits(t.DayOfWeek, rep)) t = t.AddDays(1);
            return t;
        }

        static bool Fits(DayOfWeek d, string rep)
        {
            bool weekend = d == DayOfWeek.Saturday || d == DayOfWeek.Sunday;
            // Any rule other than weekday or weekend, "daily" and "" included, fits every day.
            return rep == "weekday" ? !weekend : rep == "weekend" ? weekend : true;
        }

        public static string RepeatText(string rep)
        {
            return rep == "daily" ? "毎日" : rep == "weekday" ? "平日" : rep == "weekend" ? "土日" : "";
        }
    }
}
