/*
 * Table-driven checks of Logic cover countdown and clock parsing, the inputs it must refuse,
 * NextAlarm from a fixed Friday morning, and the text formatters. Each case passes its input as
 * the assertion message, so a failing entry is named.
 */
using System;
using System.Linq;
using NekoAlarm;
using Xunit;

public class LogicTests
{
    [Fact]
    public void ParseReadsCountdownsInMinutesOrUnits()
    {
        // "１ 時間" uses a full-width digit and a space, which normalisation and whitespace removal
        // turn into 1時間.
        var cases = new[] { Tuple.Create("3", 180), Tuple.Create("90秒", 90), Tuple.Create("1時間半", 5400),
            Tuple.Create("1時間30分", 5400), Tuple.Create("2分30秒", 150), Tuple.Create("１ 時間", 3600) };
        foreach (var c in cases)
        {
            bool alarm; int sec, h, mi;
            Assert.True(Logic.Parse(c.Item1, out alarm, out sec, out h, out mi), c.Item1);
            Assert.Equal(Tuple.Create(false, c.Item2, 0, 0), Tuple.Create(alarm, sec, h, mi));
        }
    }

    [Fact]
    public void ParseReadsClockTimes()
    {
        var cases = new[] { Tuple.Create("7:30", 7, 30), Tuple.Create("19時", 19, 0), Tuple.Create("19時30分", 19, 30),
            Tuple.Create("19時半", 19, 30), Tuple.Create("０：１５", 0, 15) };
        foreach (var c in cases)
        {
            bool alarm; int sec, h, mi;
            Assert.True(Logic.Parse(c.Item1, out alarm, out sec, out h, out mi), c.Item1);
            Assert.Equal(Tuple.Create(true, 0, c.Item2, c.Item3), Tuple.Create(alarm, sec, h, mi));
        }
    }

    [Fact]
    public void ParseRefusesWhatIsNeitherAndZeroCountdowns()
    {
        // "" and "0" match but total zero, and "25:00" and "7:60" are out of range. "半" needs an
        // hour before it, and eleven digits exceed the five-digit cap.
        foreach (var text in new[] { "", "abc", "25:00", "7:60", "0", "0分", "半", "99999999999" })
        {
            bool alarm; int sec, h, mi;
            Assert.False(Logic.Parse(text, out alarm, out sec, out h, out mi), text);
        }
    }

    [Fact]
    public void NextAlarmTakesTheFirstFittingDayStrictlyAfterNow()
    {
        var friday = new DateTime(2026, 12, 18, 8, 0, 0);
        Assert.Equal(new DateTime(2026, 12, 18, 9, 0, 0), Logic.NextAlarm(friday, 9, 0, ""));
        // An alarm time equal to now goes to the next day.
        Assert.Equal(new DateTime(2026, 12, 19, 8, 0, 0), Logic.NextAlarm(friday, 8, 0, ""));
        Assert.Equal(new DateTime(2026, 12, 19, 7, 30, 0), Logic.NextAlarm(friday, 7, 30, "daily"));
        // A weekday alarm from Friday skips Saturday and Sunday and lands on Monday the 21st.
        Assert.Equal(new DateTime(2026, 12, 21, 7, 30, 0), Logic.NextAlarm(friday, 7, 30, "weekday"));
        Assert.Equal(new DateTime(2026, 12, 19, 7, 30, 0), Logic.NextAlarm(friday, 7, 30, "weekend"));
        Assert.Equal(new DateTime(2026, 12, 19, 9, 0, 0), Logic.NextAlarm(friday, 9, 0, "weekend"));
    }

    [Fact]
    public void TextsForDurationsClocksDaysAndRepeats()
    {
        Assert.Equal(new[] { "3分", "1分30秒", "45秒", "1時間", "1時間30分", "1時間1分1秒" },
            new[] { 180, 90, 45, 3600, 5400, 3661 }.Select(Logic.Dur));
        // Zero and negative seconds both give 0:00.
        Assert.Equal(new[] { "4:05", "1:02:03", "0:00", "0:00" }, new[] { 245, 3723, 0, -5 }.Select(Logic.Left));
        var now = new DateTime(2026, 12, 18, 8, 0, 0);
        Assert.Equal("今日 7:30", Logic.When(new DateTime(2026, 12, 18, 7, 30, 0), now));
        Assert.Equal("明日 7:30", Logic.When(new DateTime(2026, 12, 19, 7, 30, 0), now));
        Assert.Equal("12/21(月) 7:30", Logic.When(new DateTime(2026, 12, 21, 7, 30, 0), now));
        Assert.Equal(new[] { "毎日", "平日", "土日" }, new[] { "daily", "weekday", "weekend" }.Select(Logic.RepeatText));
    }
}
