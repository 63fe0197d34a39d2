using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NekoAlarm
{
    /// <summary>
    /// Shared colors and a button factory, so both forms use the same palette and button look.
    /// </summary>
    static class Theme
    {
        public static readonly Color Amber = Color.FromArgb(0xF5, 0x9E, 0x0B);
        public static readonly Color Deep = Color.FromArgb(0xB4, 0x64, 0x00);
        public static readonly Color Ink = Color.FromArgb(0x28, 0x28, 0x30);
        public static readonly Color Soft = Color.FromArgb(0xFD, 0xF6, 0xEA);

        /// <summary>
        /// Every button starts at height 30 with a flat white face; callers then override Height,
        /// colors, font or bounds as needed.
        /// </summary>
        public static Button Btn(string t, int w)
        {
            var b = new Button { Text = t, Width = w, Height = 30, FlatStyle = FlatStyle.Flat,
                BackColor = Color.White, Cursor = Cursors.Hand };
            b.FlatAppearance.BorderColor = Color.FromArgb(0xE1, 0xCD, 0xAA);
            return b;
        }
    }

    class Ring : Form
    {
        /// <summary>
        /// Set before any button's callback runs, so the FormClosing handler knows a choice was
        /// already made and does not call stop a second time.
        /// </summary>
        bool done;
        /// <summary>
        /// Each path out of the dialog calls exactly one of stop or snooze: the three buttons
        /// directly, and a user close through the FormClosing handler, which counts as stop.
        /// </summary>
        public Ring(Item it, Action stop, Action<int> snooze)
        {
            Text = "ネコアラーム"; TopMost = true; FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false; StartPosition = FormStartPosition.CenterScreen;
            BackColor = Theme.Soft; Font = new Font("Yu Gothic UI", 10f);
            AutoScaleMode = AutoScaleMode.Dpi;
            // Icon extraction can throw; the form then keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            // An alarm shows its due time in H:mm format; a timer shows its full duration as
            // formatted by Logic.Dur.
            var head = new Label {
                Text = "⏰ " + (it.IsAlarm ? it.Due.ToString("H:mm") + " になりました" : Logic.Dur(it.Seconds) + " たちました"),
                Font = new Font("Yu Gothic UI", 20f, FontStyle.Bold), ForeColor = Theme.Deep,
                AutoSize = false, TextAlign = ContentAlignment.MiddleCenter,
                Left = 10, Top = 16, Width = 400, Height = 46 };
            // An empty name falls back to a generic label chosen by the item's kind.
            var nm = new Label {
                Text = it.Name == "" ? (it.IsAlarm ? "アラーム" : "タイマー") : it.Name,
                Font = new Font("Yu Gothic UI", 15f),
                ForeColor = Theme.Ink, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter,
                Left = 10, Top = 64, Width = 400, Height = 36 };
            var stopb = Theme.Btn("止める", 130); stopb.Left = 30; stopb.Top = 116; stopb.Height = 42;
            stopb.BackColor = Theme.Amber; stopb.ForeColor = Color.White;
            stopb.Font = new Font("Yu Gothic UI", 12f, FontStyle.Bold);
            var s5 = Theme.Btn("5分後にもう一度", 120); s5.Left = 170; s5.Top = 116; s5.Height = 42;
            var s10 = Theme.Btn("10分後", 80); s10.Left = 300; s10.Top = 116; s10.Height = 42;
            // The order matters: done is set first, so the FormClosing raised by Close skips its
            // own stop call.
            stopb.Click += (s, e) => { done = true; stop(); Close(); };
            s5.Click += (s, e) => { done = true; snooze(5); Close(); };
            s10.Click += (s, e) => { done = true; snooze(10); Close(); };
            Controls.AddRange(new Control[] { head, nm, stopb, s5, s10 });
            ClientSize = new Size(420, 176);
            AcceptButton = stopb;
            // Only a user close with no button pressed counts as stop; other close reasons, such
            // as application exit, call neither callback.
            FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing && !done) { done = true; stop(); } };
        }
        /// <summary>
        /// Activate and the User32 call run after the window is shown, when its handle exists, to
        /// pull the dialog in front of other windows.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Activate();
            User32.SetForegroundWindow(Handle);
        }
    }

    /// <summary>
    /// The main window turns typed text or preset buttons into app.Add calls and lists app.Items as
    /// rows. A live preview hint follows the input box. While the window is visible, a one-second
    /// tick refreshes each row's remaining time. Rows are rebuilt only through Rebuild, and Rebuild
    /// does nothing while the window is hidden.
    /// </summary>
    class Main : Form
    {
        readonly TextBox input, name;
        readonly ComboBox rep;
        readonly Label hint;
        readonly FlowLayoutPanel list;
        /// <summary>
        /// This is the Windows Forms timer, so UpdateLeft runs on the UI thread and can touch the
        /// labels directly.
        /// </summary>
        readonly Timer tick = new Timer { Interval = 1000 };
        readonly App app;
        /// <summary>
        /// Maps an item Id to its remaining-time label; Rebuild fills it and UpdateLeft reads it,
        /// skipping items that have no label.
        /// </summary>
        readonly Dictionary<int, Label> left = new Dictionary<int, Label>();
        // One font and one tooltip serve every row, so a rebuild makes no new handles for them.
        readonly Font leftFont = new Font("Yu Gothic UI", 13f, FontStyle.Bold);
        readonly ToolTip tip = new ToolTip();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr h, int m, IntPtr w, string l);

        public Main(App app)
        {
            this.app = app;
            Text = "ネコアラーム"; Font = new Font("Yu Gothic UI", 10f);
            BackColor = Color.White; FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false; StartPosition = FormStartPosition.CenterScreen;
            AutoScaleMode = AutoScaleMode.Dpi;
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var title = new Label { Text = "時間（3、90秒、1時間半）か 時刻（7:30、19時）",
                Left = 14, Top = 12, Width = 380, ForeColor = Color.DimGray };
            input = new TextBox { Left = 14, Top = 36, Width = 150, Height = 30,
                Font = new Font("Yu Gothic UI", 13f) };

            name = new TextBox { Left = 172, Top = 38, Width = 140, Height = 28 };
            SetCue(name, "名前（なくてもOK）");

            var start = Theme.Btn("▶ スタート", 90); start.Left = 318; start.Top = 36; start.Height = 32;
            start.BackColor = Theme.Amber; start.ForeColor = Color.White;
            start.Font = new Font("Yu Gothic UI", 10f, FontStyle.Bold);

            rep = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 14, Top = 74, Width = 90, Height = 28 };
            rep.Items.AddRange(new object[] { "1回だけ", "毎日", "平日", "土日" }); rep.SelectedIndex = 0;
            rep.Visible = false;
            hint = new Label { Left = 110, Top = 77, Width = 300, Height = 22, ForeColor = Theme.Deep };

            var row = new FlowLayoutPanel { Left = 10, Top = 104, Width = 404, Height = 36, WrapContents = false };
            // Each iteration has its own m, so each button adds its own length; for example, 25
            // adds 1500 seconds. Only 60 gets the wider button and a different label.
            foreach (int m in new[] { 1, 3, 5, 10, 15, 25, 30, 60 })
            {
                var b = Theme.Btn(m < 60 ? m + "分" : "1時間", m < 60 ? 44 : 56);
                b.Margin = new Padding(2);
                // Presets ignore the input box and the repeat choice: they always add a timer with
                // no repeat, using only the typed name.
                b.Click += (s, e) => app.Add(false, m * 60, 0, 0, name.Text.Trim(), "");
                row.Controls.Add(b);
            }

            list = new FlowLayoutPanel { Left = 10, Top = 146, Width = 404, Height = 250,
                AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };

            Controls.AddRange(new Control[] { title, input, name, start, rep, hint, row, list });
            ClientSize = new Size(424, 404);
            AcceptButton = start;

            input.TextChanged += (s, e) => Preview();
            start.Click += (s, e) => Start();
            tick.Tick += (s, e) => UpdateLeft();
            // Rebuild returns early while the window is hidden, so showing the window must rebuild
            // the rows; hiding it stops the tick.
            VisibleChanged += (s, e) => { if (Visible) { Rebuild(); tick.Start(); input.Focus(); } else tick.Stop(); };
            // A user close only hides the window, so the form and its state survive; other close
            // reasons are not cancelled.
            FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); } };
        }

        /// <summary>
        /// The handle does not exist yet in the constructor, so the message is sent from
        /// HandleCreated, which also repeats it if the handle is recreated.
        /// </summary>
        static void SetCue(TextBox t, string cue)
        {
            t.HandleCreated += (s, e) => SendMessage(t.Handle, 0x1501, (IntPtr)1, cue);
        }

        /// <summary>
        /// Text that is empty after trimming clears the hint, and text that fails to parse shows
        /// examples. An alarm shows the repeat box and its next ring time under the current repeat
        /// choice. A timer shows its duration and clock time; for example, 5400 s at 7:30 gives
        /// 9:00.
        /// </summary>
        void Preview()
        {
            if (input.Text.Trim() == "") { hint.Text = ""; rep.Visible = false; return; }
            bool alarm; int sec, h, mi;
            if (!Logic.Parse(input.Text, out alarm, out sec, out h, out mi)) { hint.Text = "？ 例: 3（3分）、1時間半、7:30"; rep.Visible = false; return; }
            rep.Visible = alarm;
            hint.Text = alarm ? "→ " + Logic.When(Logic.NextAlarm(DateTime.Now, h, mi, Rep()), DateTime.Now) + " に鳴らします"
                              : "→ " + Logic.Dur(sec) + "後（" + DateTime.Now.AddSeconds(sec).ToString("H:mm") + "）に鳴らします";
        }

        /// <summary>
        /// Math.Max turns a SelectedIndex of -1 into 0, which gives the no-repeat key "".
        /// </summary>
        string Rep() { return new[] { "", "daily", "weekday", "weekend" }[Math.Max(0, rep.SelectedIndex)]; }

        void Start()
        {
            bool alarm; int sec, h, mi;
            // The input is parsed again here rather than trusting the preview, since the text may
            // have changed.
            if (!Logic.Parse(input.Text, out alarm, out sec, out h, out mi)) { hint.Text = "？ 例: 3（3分）、1時間半、7:30"; input.Focus(); return; }
            app.Add(alarm, sec, h, mi, name.Text.Trim(), alarm ? Rep() : "");
            input.Text = ""; name.Text = ""; rep.SelectedIndex = 0; input.Focus();
        }

        /// <summary>
        /// Paused items sort last because they are given DateTime.MaxValue; the others sort by Due,
        /// soonest first.
        /// </summary>
        public void Rebuild()
        {
            if (!Visible) return;
            list.SuspendLayout();
            // The old rows are disposed, not only removed, so their window handles are freed.
            foreach (var c in list.Controls.Cast<Control>().ToList()) c.Dispose();
            // RemoveAll drops the tooltip links that still point at the disposed restart buttons.
            list.Controls.Clear(); left.Clear(); tip.RemoveAll();
            if (app.Items.Count == 0)
                list.Controls.Add(new Label { Text = "いま動いているものはありません。上に入れるか、ボタンを押すとすぐ始まります",
                    Width = 380, Height = 44, ForeColor = Color.Gray });
            foreach (var it in app.Items.OrderBy(i => i.Paused ? DateTime.MaxValue : i.Due))
            {
                var row = new Panel { Width = 380, Height = 52, BackColor = Theme.Soft, Margin = new Padding(0, 0, 0, 6) };
                var nm = new Label { Left = 10, Top = 4, Width = 220, Height = 22,
                    Text = (it.IsAlarm ? "⏰ " : "⏳ ") + (it.Name == "" ? (it.IsAlarm ? "アラーム" : "タイマー " + Logic.Dur(it.Seconds)) : it.Name),
                    ForeColor = Theme.Ink, AutoEllipsis = true };
                // Alarm rows have no pause or restart buttons, so their label is wider; the 245
                // width for timers ends before the restart button at 258.
                var lbl = new Label { Left = 10, Top = 24, Width = it.IsAlarm ? 325 : 245, Height = 26, AutoEllipsis = true,
                    Font = leftFont, ForeColor = Theme.Deep };
                left[it.Id] = lbl;
                var del = Theme.Btn("✕", 34); del.SetBounds(338, 11, 34, 30);
                // The lambda captures this iteration's item, so each delete button removes its own
                // Id.
                del.Click += (s, e) => app.Remove(it.Id);
                row.Controls.AddRange(new Control[] { nm, lbl, del });
                if (!it.IsAlarm)
                {
                    var pb = Theme.Btn(it.Paused ? "▶" : "⏸", 34); pb.SetBounds(298, 11, 34, 30);
                    pb.Click += (s, e) => app.Pause(it.Id);
                    row.Controls.Add(pb);
                    var res = Theme.Btn("↺", 34); res.SetBounds(258, 11, 34, 30);
                    res.Click += (s, e) => app.Restart(it.Id);
                    tip.SetToolTip(res, "最初から");
                    row.Controls.Add(res);
                }
                list.Controls.Add(row);
            }
            list.ResumeLayout();
            // The new labels are filled at once instead of staying blank until the next tick.
            UpdateLeft();
        }

        /// <summary>
        /// Ceiling rounds the remaining time up: 59.2 s shows as 60, so the display reaches 0 only
        /// at Due. A paused item shows its stored PausedLeft instead.
        /// </summary>
        void UpdateLeft()
        {
            var now = DateTime.Now;
            foreach (var it in app.Items)
            {
                Label lbl;
                if (!left.TryGetValue(it.Id, out lbl)) continue;
                lbl.Text = it.Paused ? "⏸ " + Logic.Left(it.PausedLeft) :
                    it.IsAlarm ? Logic.When(it.Due, now) + (it.Repeat != "" ? "（" + Logic.RepeatText(it.Repeat) + "）" : "") + "　あと " + Logic.Left((int)Math.Ceiling((it.Due - now).TotalSeconds))
                    : Logic.Left((int)Math.Ceiling((it.Due - now).TotalSeconds)) + "　（" + it.Due.ToString("H:mm") + "）";
            }
            // The hint is refreshed each second so its clock times stay current; Preview itself
            // handles input that is only whitespace.
            if (input.Text != "") Preview();
        }
    }
}
