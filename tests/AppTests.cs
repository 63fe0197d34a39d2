/*
 * Drives App through its public methods and through the main window's buttons and text boxes,
 * found by their text, then checks Items and the open Ring forms. Each test gets its own App,
 * because xUnit builds a new class instance per test and calls Dispose after it. Due and Answer
 * stand in for the clock and the user: Due makes the single item overdue and runs Check, and
 * Answer clicks a button on the single open Ring.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using NekoAlarm;
using Xunit;

// Each test runs the program's App with its main window, as the start does, and checks the ring
// directly rather than waiting on the clock.
public class AppTests : IDisposable
{
    readonly App app = new App();

    public void Dispose()
    {
        // The forms are copied to a list because disposing a form removes it from OpenForms during
        // the loop.
        foreach (var f in Application.OpenForms.OfType<Ring>().ToList()) f.Dispose();
        app.MainForm.Dispose();
    }

    static Control Find(Control root, string text)
    {
        // Searches depth-first with the root included, returning the first control whose Text
        // matches, or null if none does.
        return root.Text == text ? root : root.Controls.Cast<Control>().Select(c => Find(c, text)).FirstOrDefault(c => c != null);
    }

    Item Due()
    {
        // Single throws unless exactly one item exists.
        var it = app.Items.Single();
        it.Due = DateTime.Now.AddSeconds(-1);
        app.Check();
        return it;
    }

    static void Answer(string button)
    {
        // Single throws unless exactly one Ring is open.
        var ring = Application.OpenForms.OfType<Ring>().Single();
        ((Button)Find(ring, button)).PerformClick();
    }

    [Fact]
    public void QuickButtonStartsANamedCountdownRow()
    {
        // The second text box holds the name, and the padded name is expected back trimmed.
        app.MainForm.Controls.OfType<TextBox>().ElementAt(1).Text = " お茶 ";
        ((Button)Find(app.MainForm, "1分")).PerformClick();
        var it = app.Items.Single();
        Assert.Equal(Tuple.Create(false, 60, "お茶"), Tuple.Create(it.IsAlarm, it.Seconds, it.Name));
        Assert.InRange((it.Due - DateTime.Now).TotalSeconds, 58, 60);
        Assert.NotNull(Find(app.MainForm, "⏳ お茶"));
    }

    [Fact]
    public void StartAddsTypedTimesAndRefusesOthers()
    {
        var input = app.MainForm.Controls.OfType<TextBox>().First();
        input.Text = "abc";
        ((Button)Find(app.MainForm, "▶ スタート")).PerformClick();
        Assert.Empty(app.Items);
        // Unparsable text adds nothing and shows the hint instead.
        Assert.NotNull(Find(app.MainForm, "？ 例: 3（3分）、1時間半、7:30"));
        input.Text = "90秒";
        ((Button)Find(app.MainForm, "▶ スタート")).PerformClick();
        Assert.Equal(90, app.Items.Single().Seconds);
        Assert.NotNull(Find(app.MainForm, "⏳ タイマー 1分30秒"));
    }

    [Fact]
    public void DueItemRingsOnceAndStopRemovesIt()
    {
        app.Add(false, 60, 0, 0, "", "");
        Due();
        // The second Check finds the item already ringing and opens no other Ring.
        app.Check();
        Assert.Single(Application.OpenForms.OfType<Ring>());
        Answer("止める");
        Assert.Empty(app.Items);
        Assert.Empty(Application.OpenForms.OfType<Ring>());
    }

    [Fact]
    public void StopMovesARepeatingAlarmToItsNextTime()
    {
        app.Add(true, 0, 7, 30, "", "weekday");
        Due();
        Answer("止める");
        // Stop keeps a repeating alarm in the list, with Due at its next weekday 7:30.
        Assert.Equal(Logic.NextAlarm(DateTime.Now, 7, 30, "weekday"), app.Items.Single().Due);
        Assert.Empty(Application.OpenForms.OfType<Ring>());
    }

    [Fact]
    public void SnoozeRingsAgainAfterItsMinutes()
    {
        app.Add(false, 60, 0, 0, "", "");
        var it = Due();
        Answer("10分後");
        Assert.InRange((it.Due - DateTime.Now).TotalMinutes, 9.9, 10);
        // A snoozed item is not due yet, so Check opens nothing until Due pushes it back into the
        // past.
        app.Check();
        Assert.Empty(Application.OpenForms.OfType<Ring>());
        Due();
        Assert.Single(Application.OpenForms.OfType<Ring>());
    }

    [Fact]
    public void PauseKeepsTheTimeLeftAndResumeRestartAndRemoveAct()
    {
        app.Add(false, 90, 0, 0, "", "");
        var it = app.Items.Single();
        // 84.2 seconds left rounds up to 85 when paused.
        it.Due = DateTime.Now.AddSeconds(84.2);
        app.Pause(it.Id);
        Assert.True(it.Paused);
        Assert.Equal(85, it.PausedLeft);
        // While the item is paused, Check ignores an overdue Due.
        it.Due = DateTime.Now.AddSeconds(-1);
        app.Check();
        Assert.Empty(Application.OpenForms.OfType<Ring>());
        app.Pause(it.Id);
        Assert.False(it.Paused);
        Assert.InRange((it.Due - DateTime.Now).TotalSeconds, 84, 85);
        app.Pause(it.Id);
        // Restart clears the pause and counts the full 90 seconds again.
        app.Restart(it.Id);
        Assert.False(it.Paused);
        Assert.InRange((it.Due - DateTime.Now).TotalSeconds, 89, 90);
        app.Remove(it.Id);
        Assert.Empty(app.Items);
    }
}
