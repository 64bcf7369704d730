/*
 * A single dialog that shows one of three views, chosen by the view state: progress, an update
 * prompt, or a completion message. The view state, check state and completion type can be set from
 * any thread. Each setter stores the value and, once the window handle exists, queues RefreshView
 * onto the UI thread, which works out every control's visibility and the message text from those
 * fields. State set before the handle exists is picked up by the refresh in the constructor or in
 * OnLoad. The buttons call LiveUpdateProgram.Controller, which must be set before a click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GartaTix.EntityCLR.LiveUpdate;

namespace GartaTix.LiveUpdate.View
{
    /// <summary>
    /// 升级画面：检查中／升级确认／升级完成，一次显示一个
    /// </summary>
    public class LiveUpdateStatusForm : Form
    {
        private Label messageLabel = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Button updateButton = new Button();
        private Button cancelButton = new Button();
        private Button closeButton = new Button();

        private LiveUpdateViewState liveUpdateViewState;
        private LiveUpdateCheckState liveUpdateCheckState;
        private string completeViewMessageType;
        /// <summary>
        /// Text of the Status view. ReportProgress and the update click overwrite it, and it is
        /// shown only while the view is Status.
        /// </summary>
        private string statusText = "正在检查更新，请稍候…";

        public LiveUpdateStatusForm()
        {
            Text = "GartaTix 在线升级";
            ClientSize = new Size(400, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // The tests pass these control names to Controls.Find, so renaming a control breaks
            // those lookups.
            messageLabel.Name = "messageLabel";
            messageLabel.SetBounds(12, 12, 376, 60);
            progressBar.SetBounds(12, 80, 376, 20);
            updateButton.Name = "updateButton";
            updateButton.Text = "更新";
            updateButton.SetBounds(232, 112, 75, 26);
            updateButton.Click += new EventHandler(UpdateButton_Click);
            cancelButton.Name = "cancelButton";
            cancelButton.Text = "取消";
            cancelButton.SetBounds(313, 112, 75, 26);
            cancelButton.Click += new EventHandler(ExitButton_Click);
            closeButton.Name = "closeButton";
            closeButton.Text = "关闭";
            // Close has the same bounds as cancel. The two never overlap on screen because cancel
            // shows only in Dialog and close only in Complete.
            closeButton.SetBounds(313, 112, 75, 26);
            closeButton.Click += new EventHandler(ExitButton_Click);
            Controls.AddRange(new Control[] { messageLabel, progressBar, updateButton, cancelButton, closeButton });
            // Runs directly on the constructing thread. Since the default view is Status, the
            // checking text is in place before the form is shown.
            RefreshView();
        }

        public LiveUpdateViewState LiveUpdateViewState
        {
            get { return liveUpdateViewState; }
            set
            {
                liveUpdateViewState = value;
                ShowView();
            }
        }

        public LiveUpdateCheckState LiveUpdateCheckState
        {
            get { return liveUpdateCheckState; }
            set
            {
                liveUpdateCheckState = value;
                ShowView();
            }
        }

        public string CompleteViewMessageType
        {
            get { return completeViewMessageType; }
            set
            {
                completeViewMessageType = value;
                ShowView();
            }
        }

        /// <summary>
        /// 显示下载、复制的进度
        /// </summary>
        public void ReportProgress(UpgradeProgressInfo info)
        {
            // Unlike the setters, this refreshes directly, so the caller must already be on the UI
            // thread. Both info and info.File must be non-null, and a percentage outside 0 to 100
            // throws.
            progressBar.Value = info.ProgressPercentage;
            // Example: file a.zip, number 2 of 3, at 40 percent, gives the action text, a.zip,
            // (2/3) and 40%.
            statusText = string.Format("{0} {1}  ({2}/{3})  {4}%", info.ActionState, info.File.FileName, info.CurrentFileNumber, info.TotalFileNumber, info.ProgressPercentage);
            RefreshView();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            //--窗口句柄创建之前设置的状态在加载时显示
            RefreshView();
        }

        /// <summary>
        /// 状态可能从其他线程设置，转到画面线程刷新
        /// </summary>
        private void ShowView()
        {
            // Calling BeginInvoke before the handle exists would throw, so changes made before
            // then are only stored and shown by a later refresh. Nothing is queued after disposal.
            if (IsHandleCreated && !IsDisposed)
            {
                // BeginInvoke returns at once, so a setter on a worker thread doesn't wait for the
                // redraw.
                BeginInvoke(new MethodInvoker(RefreshView));
            }
        }

        private void RefreshView()
        {
            progressBar.Visible = liveUpdateViewState == LiveUpdateViewState.Status;
            updateButton.Visible = liveUpdateViewState == LiveUpdateViewState.Dialog;
            // Cancel shows only together with the update button, and only when the update is
            // optional, so a must-update prompt offers no cancel button.
            cancelButton.Visible = updateButton.Visible && liveUpdateCheckState != LiveUpdateCheckState.MustUpdate;
            closeButton.Visible = liveUpdateViewState == LiveUpdateViewState.Complete;
            switch (liveUpdateViewState)
            {
                case LiveUpdateViewState.Status:
                    messageLabel.Text = statusText;
                    break;
                case LiveUpdateViewState.Dialog:
                    messageLabel.Text = liveUpdateCheckState == LiveUpdateCheckState.MustUpdate
                        ? "发现必须安装的新版本，请更新后再使用。" : "发现新版本，是否现在更新？";
                    break;
                default:
                    messageLabel.Text = CompleteMessage();
                    break;
            }
        }

        private string CompleteMessage()
        {
            // The completion type is a code string. Null, or any value not listed, falls to the
            // no-new-version text. For example, Hight gives the version-above-server message, as
            // the tests check.
            switch (completeViewMessageType)
            {
                case "New":
                    return "当前已是最新版本。";
                case "Hight":
                    return "当前版本高于服务器支持的版本，无需更新。";
                case "Faild":
                    return "检查更新失败，请稍后再试。";
                case "Complete":
                    return "更新结束。";
                default:
                    return "服务器上没有新的版本。";
            }
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            // The flag is set first so the controller sees the user's choice when it starts. The
            // status text is set before the view change so that the queued refresh shows the
            // preparing text instead of the checking text.
            LiveUpdateProgram.Controller.NeedLiveUpdate = true;
            statusText = "正在准备更新，请稍候…";
            LiveUpdateViewState = LiveUpdateViewState.Status;
            LiveUpdateProgram.Controller.StartUpdate();
        }

        private void ExitButton_Click(object sender, EventArgs e)
        {
            // Cancel and close share this handler, and both leave through the controller's Exit.
            LiveUpdateProgram.Controller.Exit();
        }
    }
}
