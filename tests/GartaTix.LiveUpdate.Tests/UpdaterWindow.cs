using System;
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
        private readonly Thread thread;

        internal UpdaterWindow(ThreadStart start)
        {
            LiveUpdateProgram.Controller = null;
            thread = new Thread(start);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitUntil(() => Form != null && Form.IsHandleCreated);
        }

        internal static UpdaterWindow Run(string soft, string current, string support, string url)
        {
            return new UpdaterWindow(() =>
            {
                LiveUpdateProgram.Controller = new LiveUpdateController { CurrentSoft = soft, CurrentVersion = current, ServerSupportVersion = support, LiveUpdateURL = url };
                StartingUtil.InitializeSystemInfo(false);
                LiveUpdateProgram.Controller.Run();
            });
        }

        internal LiveUpdateStatusForm Form
        {
            get { return LiveUpdateProgram.Controller == null ? null : LiveUpdateProgram.Controller.StatusForm; }
        }

        /// <summary>
        /// 等到按钮显示出来，返回画面上的文字
        /// </summary>
        internal string TextWith(string buttonName)
        {
            WaitUntil(() => (bool)Form.Invoke(new Func<bool>(() => Form.Controls.Find(buttonName, true)[0].Visible)));
            return (string)Form.Invoke(new Func<string>(() => Form.Controls.Find("messageLabel", true)[0].Text));
        }

        internal bool Shows(string buttonName)
        {
            return (bool)Form.Invoke(new Func<bool>(() => Form.Controls.Find(buttonName, true)[0].Visible));
        }

        internal void Click(string buttonName)
        {
            TextWith(buttonName);
            Form.Invoke(new MethodInvoker(() => ((Button)Form.Controls.Find(buttonName, true)[0]).PerformClick()));
        }

        /// <summary>
        /// 画面关闭、线程结束
        /// </summary>
        internal void WaitClosed()
        {
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the window did not close");
        }

        internal static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(100);
            }
        }

        internal static string WriteLiveUpdates(string dir, string updateInfos)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "LiveUpdates.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Updates><UpdateInfos>" + updateInfos + "</UpdateInfos></Updates>");
            return new Uri(path).AbsoluteUri;
        }
    }
}
