/*
 * Drives the check phase end to end through UpdaterWindow and asserts the message the status form
 * shows for each outcome. Every test waits for the button of the expected view, reads the label,
 * then closes the window through a button or Exit and waits for the run to end. An update URL with
 * no file behind it, or an empty one, makes the download fail.
 */
using System;
using System.IO;
using System.Reflection;
using GartaTix.LiveUpdate.Business;
using GartaTix.Utility.Conf;
using Xunit;

namespace GartaTix.LiveUpdate.Tests
{
    public class CheckVersionTests
    {
        private const string Versions = "<UpdateInfo><SoftName>GartaTix</SoftName><SoftVersions>"
            + "<SoftVersion><ServerVersion>1.0.0.3</ServerVersion><MustUpdate>{0}</MustUpdate></SoftVersion>"
            + "<SoftVersion><ServerVersion>1.0.0.2</ServerVersion><MustUpdate>false</MustUpdate></SoftVersion>"
            + "</SoftVersions></UpdateInfo>";

        [Fact]
        public void StartShowsTheNewestVersionAndASecondCopyReturnsAtOnce()
        {
            string logPath = Path.Combine(SystemFilePath.DirBin, "Log", "LiveUpdate.log");
            // Main is called through reflection on the entry point, so the test exercises its own
            // argument handling and logging.
            MethodInfo main = typeof(LiveUpdateProgram).Assembly.EntryPoint;
            string[] args = { "GartaTix", "1.0.0.2", "1.0.0.2", "file:///nowhere/LiveUpdates.xml" };

            UpdaterWindow window = new UpdaterWindow(() => main.Invoke(null, new object[] { args }));
            // With the current and support versions equal, the already-latest text is expected
            // even though the URL points nowhere.
            Assert.Equal("当前已是最新版本。", window.TextWith("closeButton"));
            LiveUpdateController first = LiveUpdateProgram.Controller;
            // A second Main call while the first window is open is expected to return without
            // creating a form handle. It replaces the static controller, so the first one is put
            // back before its window is closed.
            main.Invoke(null, new object[] { args });
            Assert.False(LiveUpdateProgram.Controller.StatusForm.IsHandleCreated);
            LiveUpdateProgram.Controller = first;
            window.Click("closeButton");
            window.WaitClosed();
            // After closing, the log must contain the soft-name line and end with the closing
            // marker line.
            string log = File.ReadAllText(logPath);
            Assert.Contains("主程序对象ID:GartaTix", log);
            Assert.EndsWith("☆☆☆LiveUpdate结束☆☆☆" + Environment.NewLine, log);
        }

        [Fact]
        public void ACurrentVersionAboveTheServerSupportVersionIsSaid()
        {
            UpdaterWindow window = UpdaterWindow.Run("GartaTix", "1.0.0.3", "1.0.0.2", "file:///nowhere/LiveUpdates.xml");
            Assert.Equal("当前版本高于服务器支持的版本，无需更新。", window.TextWith("closeButton"));
            window.Click("closeButton");
            window.WaitClosed();
        }

        [Theory]
        [InlineData("GartaTix", "1.0.0.4", "服务器上没有新的版本。")]
        [InlineData("OtherSoft", "1.0.0.2", "检查更新失败，请稍后再试。")]
        public void CheckEndsInTheCompleteView(string soft, string support, string message)
        {
            string url = UpdaterWindow.WriteLiveUpdates(string.Format(Versions, "false"));
            UpdaterWindow window = UpdaterWindow.Run(soft, "1.0.0.1", support, url);
            Assert.Equal(message, window.TextWith("closeButton"));
            window.Click("closeButton");
            window.WaitClosed();
        }

        [Theory]
        [InlineData("file:///nowhere/LiveUpdates.xml")]
        [InlineData("")]
        public void ADownloadThatFailsEndsInFailedAndLeavesAnOlderListUnread(string url)
        {
            // An older list is first copied beside the program, yet the failed download must still
            // end in the failed message, so that local copy is not read in its place.
            File.Copy(new Uri(UpdaterWindow.WriteLiveUpdates(string.Format(Versions, "false"))).LocalPath, SystemFilePath.FilePathLiveUpdates, true);
            UpdaterWindow window = UpdaterWindow.Run("GartaTix", "1.0.0.1", "1.0.0.2", url);
            Assert.Equal("检查更新失败，请稍后再试。", window.TextWith("closeButton"));
            window.Click("closeButton");
            window.WaitClosed();
            File.Delete(SystemFilePath.FilePathLiveUpdates);
        }

        [Fact]
        public void ANewerVersionAsksTheUserWhoMayDecline()
        {
            string url = UpdaterWindow.WriteLiveUpdates(string.Format(Versions, "false"));
            UpdaterWindow window = UpdaterWindow.Run("GartaTix", "1.0.0.1", "1.0.0.2", url);
            Assert.Equal("发现新版本，是否现在更新？", window.TextWith("updateButton"));
            window.Click("cancelButton");
            window.WaitClosed();
            // NeedLiveUpdate must remain false after cancel, because only the update button sets
            // it.
            Assert.False(LiveUpdateProgram.Controller.NeedLiveUpdate);
        }

        [Fact]
        public void AMustUpdateVersionOffersNoCancel()
        {
            string url = UpdaterWindow.WriteLiveUpdates(string.Format(Versions, "true"));
            UpdaterWindow window = UpdaterWindow.Run("GartaTix", "1.0.0.1", "1.0.0.2", url);
            Assert.Equal("发现必须安装的新版本，请更新后再使用。", window.TextWith("updateButton"));
            // With MustUpdate true the prompt has no cancel button, so the test ends the run by
            // calling Exit on the form's thread.
            Assert.False(window.Shows("cancelButton"));
            window.Form.Invoke(new Action(LiveUpdateProgram.Controller.Exit));
            window.WaitClosed();
        }
    }
}
