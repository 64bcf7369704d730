/*
 * Entry point of the updater. It allows one running instance, copies positional arguments into the
 * shared Controller, initialises system info and hands over to Controller.Run, which blocks until
 * the status form closes. The controller is created before the instance check, so classes reading
 * LiveUpdateProgram.Controller find it set.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using GartaTix.Utility.Common;
using GartaTix.LiveUpdate.View;
using GartaTix.LiveUpdate.Business;
using GartaTix.Utility;

namespace GartaTix.LiveUpdate
{
    static class LiveUpdateProgram
    {
        public static EventWaitHandle InitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        internal static LiveUpdateController Controller;
        [STAThread]
        static void Main(string[] startArgs)
        {

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Controller = new LiveUpdateController();
            bool result;
            // 判断程序是否已经运行
            System.Threading.Mutex mutex = new System.Threading.Mutex(true, @"GartaTix.LiveUpdate", out result);
            // The named mutex is requested as owned; if another process already holds it, result
            // is false and this instance exits silently.
            if (!result) return;
            try
            {
                Log.SetLogger("LiveUpdate");
                LogShow.Info("\n\n\n");
                LogShow.Info("☆☆☆LiveUpdate开始☆☆☆");
                // Arguments are positional: 0 soft name, 1 current version, 2 server-supported
                // version, 3 manifest URL. Missing ones leave their properties null, and a null
                // CurrentVersion makes Run fail before showing the form.
                if (startArgs.Length > 0)
                {
                    LogShow.Info("主程序对象ID:" + startArgs[0]);
                    Controller.CurrentSoft = startArgs[0];

                    if (startArgs.Length > 1)
                    {
                        Controller.CurrentVersion = startArgs[1];
                        LogShow.Debug("主程序对象1ID:" + startArgs[1]);
                    }
                    if (startArgs.Length > 2)
                    {
                        Controller.ServerSupportVersion = startArgs[2];
                        LogShow.Debug("主程序对象2ID:" + startArgs[2]);
                    }
                    if (startArgs.Length > 3)
                    {
                        Controller.LiveUpdateURL = startArgs[3];
                        LogShow.Debug("主程序对象3ID:" + startArgs[3]);
                    }
                }
                //初始化系统信息 
                StartingUtil.InitializeSystemInfo(false);
                //启动升级主画面
                Controller.Run();

            }
            catch (Exception ex)
            {
                LogShow.Error("初期处理发生错误。", ex);
                // Startup failures are logged and shown in a message box, and the process then
                // ends.
                MessageBox.Show("Start failed, " + ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                LogShow.Info("☆☆☆LiveUpdate结束☆☆☆");
                // Keeps the mutex reachable until Main ends, so it is not collected and released
                // while the updater runs.
                GC.KeepAlive(mutex);
            }
        }
    }
}
