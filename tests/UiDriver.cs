using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace CALVENIX.Tests
{
    /// <summary>
    /// Acts on the next modal window (a dialog or a message box) once it shows, as a user would,
    /// so that a test can go through code that opens one.
    /// </summary>
    public static class UiDriver
    {
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            new System.Threading.Thread(() => { foreach (var act in work.GetConsumingEnumerable()) act(); }) { IsBackground = true }.Start();
            return work;
        }

        /// <summary>
        /// Runs a test's windows on one thread for the whole run, as the program has one UI thread:
        /// Mono's WindowsFormsSynchronizationContext posts every await's continuation to the thread
        /// that made the first window, while xunit may run the next test on another thread.
        /// </summary>
        public static void OnUiThread(Action body)
        {
            Exception error = null;
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                UiWork.Add(() => { try { body(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void OnNextModal(Action<Form> act)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (form == null) return;
                timer.Stop();
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>Pumps the window messages until done holds or the time is up; returns done.</summary>
        public static bool WaitFor(Func<bool> done, int milliseconds)
        {
            for (int waited = 0; waited < milliseconds && !done(); waited += 10)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// The screens subscribe to the shared Controller and RepositoryManager2 for the program's
        /// life; once a test's screens are gone, their handlers go too.
        /// </summary>
        public static void ForgetScreens(params object[] shared)
        {
            foreach (var instance in shared)
                instance.GetType().GetField("PropertyChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(instance, null);
        }

        /// <summary>A message box's text (Mono's message box draws it and keeps it in a field).</summary>
        public static string MessageText(Form box)
        {
            var field = box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return field?.GetValue(box) as string ?? box.Text;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
