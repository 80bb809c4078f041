/*
 * UI test helpers that find controls by name, click buttons, answer the next modal dialog and pump
 * the message loop until a condition holds.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

static class Helpers
{
    public static T Find<T>(Control parent, string name) where T : Control
    {
        // Searches all nested controls and takes the first match; a missing name throws
        // IndexOutOfRangeException.
        return (T)parent.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// The next modal dialog that opens is handed to fill, from a timer that ticks in its loop.
    /// </summary>
    public static void OnDialog(Action<Form> fill)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 20 };
        timer.Tick += (s, e) =>
        {
            foreach (Form form in Application.OpenForms)
                if (form.Modal)
                {
                    // Disposing first stops further ticks, so fill runs once even when it takes
                    // longer than a tick.
                    timer.Dispose();
                    fill(form);
                    return;
                }
        };
        timer.Start();
    }

    public static void Click(Control parent, string name)
    {
        Find<Button>(parent, name).PerformClick();
    }

    public static bool PumpUntil(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        // Gives up after 5 seconds; the final check decides the result, so a condition met at the
        // deadline still counts.
        while (!done() && watch.ElapsedMilliseconds < 5000)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return done();
    }
}
