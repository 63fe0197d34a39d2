/*
 * Starts the WinForms message loop on a single-threaded apartment thread with App as its context;
 * the loop runs until App calls ExitThread or its main form closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NekoAlarm
{
    static class User32
    {
        /// <summary>
        /// Declares the user32 SetForegroundWindow call, which takes a window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr h);
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new App());
        }
    }
}
