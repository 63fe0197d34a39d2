/*
 * Keeps the list of timers and alarms and rings them. A one-second WinForms Timer calls Check,
 * which opens a Ring for each item that is unpaused, due and not already ringing. The Ring's two
 * callbacks lead back to Stop or Snooze, which clear the ringing mark and then either drop the
 * item, move it to its next alarm day, or push it later by some minutes. Add, Remove, Pause and
 * Restart change Items by Id, and every change ends with main.Rebuild.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NekoAlarm
{
    /// <summary>
    /// One countdown or alarm: Seconds is the countdown length, Hour and Minute the alarm time, Due
    /// the moment it rings, and PausedLeft the whole seconds that were left when it was paused.
    /// </summary>
    class Item
    {
        public int Id, Seconds, PausedLeft, Hour, Minute;
        public bool IsAlarm, Paused;
        public string Name, Repeat;
        public DateTime Due;
    }

    class App : ApplicationContext
    {
        public readonly List<Item> Items = new List<Item>();
        // Items whose Ring is open, so the clock opens no second Ring for them.
        readonly HashSet<Item> ringing = new HashSet<Item>();
        readonly Timer clock = new Timer { Interval = 1000 };
        readonly NotifyIcon tray = new NotifyIcon { Text = "ネコアラーム" };
        readonly Main main;
        int lastId;

        public App()
        {
            // A failed icon lookup is swallowed, so start-up goes on without an icon.
            try { tray.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            tray.ContextMenuStrip = new ContextMenuStrip();
            tray.ContextMenuStrip.Items.Add("開く", null, (s, e) => Open());
            // Hiding the icon before ExitThread keeps it from lingering in the notification area
            // after exit.
            tray.ContextMenuStrip.Items.Add("終了", null, (s, e) => { tray.Visible = false; ExitThread(); });
            tray.DoubleClick += (s, e) => Open();
            tray.Visible = true;
            clock.Tick += (s, e) => Check();
            clock.Start();
            // Setting MainForm makes closing the main window end the message loop. The clock's
            // ticks arrive through that loop, so Check cannot run before main is set.
            MainForm = main = new Main(this);
            main.Show();
        }

        void Open() { main.Show(); main.Activate(); }

        /// <summary>
        /// First throws if no item has the id, so Pause and Restart need an existing id.
        /// </summary>
        Item Find(int id) { return Items.First(i => i.Id == id); }

        public void Add(bool alarm, int sec, int h, int mi, string name, string rep)
        {
            var now = DateTime.Now;
            // Ids count up from 1 and are not reused after a removal.
            Items.Add(new Item { Id = ++lastId, IsAlarm = alarm, Seconds = sec, Hour = h, Minute = mi, Name = name, Repeat = rep,
                Due = alarm ? Logic.NextAlarm(now, h, mi, rep) : now.AddSeconds(sec) });
            main.Rebuild();
        }

        public void Remove(int id) { Items.RemoveAll(i => i.Id == id); main.Rebuild(); }

        public void Pause(int id)
        {
            var it = Find(id);
            // Resuming rebuilds Due from the stored seconds. Pausing rounds the time left up, so
            // 84.2 s becomes 85, and a Due already passed gives zero or less, which rings at the
            // next tick after resuming.
            if (it.Paused) it.Due = DateTime.Now.AddSeconds(it.PausedLeft);
            else it.PausedLeft = (int)Math.Ceiling((it.Due - DateTime.Now).TotalSeconds);
            it.Paused = !it.Paused;
            main.Rebuild();
        }

        public void Restart(int id)
        {
            var it = Find(id);
            it.Due = DateTime.Now.AddSeconds(it.Seconds); it.Paused = false;
            main.Rebuild();
        }

        public void Check()
        {
            var now = DateTime.Now;
            // The query is copied to a list before any Ring is shown, so Items is never enumerated
            // while a callback changes it. The ringing check stops later ticks from opening a
            // second Ring for the same item.
            foreach (var it in Items.Where(i => !i.Paused && i.Due <= now && !ringing.Contains(i)).ToList())
            {
                ringing.Add(it);
                new Ring(it, () => Stop(it), m => Snooze(it, m)).Show();
            }
        }

        // A one-off item leaves the list; a repeating alarm goes on to its next day at its own time.
        void Stop(Item it)
        {
            ringing.Remove(it);
            if (it.Repeat == "") Items.Remove(it);
            else it.Due = Logic.NextAlarm(DateTime.Now, it.Hour, it.Minute, it.Repeat);
            main.Rebuild();
        }

        void Snooze(Item it, int minutes)
        {
            ringing.Remove(it);
            it.Due = DateTime.Now.AddMinutes(minutes);
            main.Rebuild();
        }
    }
}
