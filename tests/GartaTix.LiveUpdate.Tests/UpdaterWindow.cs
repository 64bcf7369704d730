/*
 * Runs the updater the way Main does, but on one long-lived STA background thread fed by a
 * blocking queue, so all tests' windows run one after another on the same UI thread. The
 * constructor clears the static controller, queues the start action, and blocks until a controller
 * exists whose form has a handle. closed is set when the start action returns or throws, which is
 * how WaitClosed learns that the run ended. Reads and clicks go through Form.Invoke so controls
 * are touched only on their own thread, and waits poll every 100 ms with a 30-second limit.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GartaTix.LiveUpdate.Business;
using GartaTix.LiveUpdate.View;
using GartaTix.Utility;
using Xunit;

namespace GartaTix.LiveUpdate.Tests
{
    /// <summary>
    /// 像 LiveUpdateProgram.Main 那样在画面线程上启动升级程序，并像用户那样看画面、按按钮
    /// </summary>
    internal sealed class UpdaterWindow
    {
        //--程序只有一个画面线程，测试也让所有画面在同一个线程上依次运行
        private static readonly BlockingCollection<Action> starts = StartWindowThread();
        private readonly ManualResetEvent closed = new ManualResetEvent(false);

        internal UpdaterWindow(Action start)
        {
            // Clearing first keeps the wait below from accepting the previous test's form before
            // the new start action assigns a controller.
            LiveUpdateProgram.Controller = null;
            starts.Add(() =>
            {
                try
                {
                    start();
                }
                finally
                {
                    // Setting closed in finally means WaitClosed is released even when start
                    // throws.
                    closed.Set();
                }
            });
            WaitUntil(() => Form != null && Form.IsHandleCreated);
        }

        private static BlockingCollection<Action> StartWindowThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action start in queue.GetConsumingEnumerable())
                {
                    start();
                }
            });
            // WinForms needs a single-threaded apartment, and IsBackground lets the test process
            // exit while this thread still waits on the queue.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return queue;
        }

        internal static UpdaterWindow Run(string soft, string current, string support, string url)
        {
            return new UpdaterWindow(() =>
            {
                // The controller is created inside the queued action, so it exists only once the
                // UI thread runs it. Passing false reuses a config that an earlier test already
                // loaded.
                LiveUpdateProgram.Controller = new LiveUpdateController { CurrentSoft = soft, CurrentVersion = current, ServerSupportVersion = support, LiveUpdateURL = url };
                StartingUtil.InitializeSystemInfo(false);
                // closed is set only after Run returns, and the tests treat that as the window
                // having closed.
                LiveUpdateProgram.Controller.Run();
            });
        }

        internal LiveUpdateStatusForm Form
        {
            get { return LiveUpdateProgram.Controller == null ? null : LiveUpdateProgram.Controller.StatusForm; }
        }

        private T OnForm<T>(Func<Control, T> read, string controlName)
        {
            // Find searches child controls recursively and takes the first match, and a name with
            // no match throws.
            return (T)Form.Invoke(new Func<T>(() => read(Form.Controls.Find(controlName, true)[0])));
        }

        internal bool Shows(string buttonName)
        {
            return OnForm(control => control.Visible, buttonName);
        }

        /// <summary>
        /// 等到按钮显示出来，返回画面上的文字
        /// </summary>
        internal string TextWith(string buttonName)
        {
            WaitUntil(() => Shows(buttonName));
            // Each button is visible in one view only, so once it shows, the label already holds
            // that view's text, because RefreshView sets both in a single call on the UI thread.
            return OnForm(control => control.Text, "messageLabel");
        }

        internal void Click(string buttonName)
        {
            WaitUntil(() => Shows(buttonName));
            // PerformClick runs the handler on the UI thread, and the lambda returns true only to
            // fit OnForm.
            OnForm(control => { ((Button)control).PerformClick(); return true; }, buttonName);
        }

        internal void WaitClosed()
        {
            // Allows 60 seconds, twice WaitUntil's limit, for runs that download and unpack before
            // closing.
            Assert.True(closed.WaitOne(TimeSpan.FromSeconds(60)), "the window did not close");
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The limit is checked only after a false condition, so a condition that is
                // already true returns at once.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 测试用的升级服务器文件夹，以 file:// URL 提供
        /// </summary>
        internal static readonly string ServerDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Server");

        internal static string WriteLiveUpdates(string updateInfos)
        {
            Directory.CreateDirectory(ServerDir);
            string path = Path.Combine(ServerDir, "LiveUpdates.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Updates><UpdateInfos>" + updateInfos + "</UpdateInfos></Updates>");
            return new Uri(path).AbsoluteUri;
        }
    }
}
