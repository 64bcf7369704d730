/*
 * Drives one update run. It decides from version strings and a server manifest whether an update
 * is offered, then downloads, copies and unpacks each update archive and records the new version.
 * Run shows the status form and, unless the versions already settle the question, starts
 * CheckVersionThread, which fetches and reads the manifest, picks a state in StartCheckVersion and
 * pushes it to the form. StartUpdate runs DoWork on a BackgroundWorker, and RunWorkerCompleted
 * writes the version back or waits for running programs, then Exit closes the form. Most methods
 * reach state through LiveUpdateProgram.Controller rather than this, so they expect this instance
 * to be that one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using GartaTix.Utility.Common;
using GartaTix.LiveUpdate.View;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using GartaTix.EntityCLR.LiveUpdate;
using GartaTix.Utility;
using GartaTix.EntityCLR;
using GartaTix.Utility.Conf;
using XmlEntityFramework;

namespace GartaTix.LiveUpdate.Business
{
    class LiveUpdateController
    {
        private const string DOWNLOADING = "Downloading";
        private const string COPYING = "Copying";
        /// <summary>
        /// Held by DoWork for the whole update and by Exit, so closing the form waits until an
        /// update in progress has finished.
        /// </summary>
        private object updateLocker = new Object();
        /// <summary>
        /// Guards needLiveUpdate, which is written from the check thread and the worker and read by
        /// StartUpdate.
        /// </summary>
        private object needLiveUpdateLocker = new Object();

        public string CurrentSoft { get; set; }

        public string LiveUpdateURL { get; set; }

        /// <summary>
        /// Set true when a run ends with any file whose Updated flag is false.
        /// </summary>
        public bool NeedRefresh { get; set; }

        private bool needLiveUpdate;

        private string versionFilePath;

        private BackgroundWorker bw;

        private LiveUpdateStatusForm statusForm;

        /// <summary>
        /// Files to fetch, rebuilt by CalculateDownloadFile; DoWork sets each file's Updated flag
        /// and RunWorkerCompleted checks them.
        /// </summary>
        public List<UpdateFile> LiveUpdateFileInfoList { get; set; }

        public LiveUpdateStatusForm StatusForm
        {
            get { return statusForm; }
            set { statusForm = value; }
        }

        internal bool NeedLiveUpdate
        {
            get
            {
                lock (needLiveUpdateLocker)
                {
                    return needLiveUpdate;
                }
            }
            set
            {
                lock (needLiveUpdateLocker)
                {
                    needLiveUpdate = value;
                }
            }
        }

        /// <summary>
        /// Version entries from the manifest for CurrentSoft. It stays null until
        /// InitLiveUpdateInfoList finds a match or the setter is used. StartCheckVersion and
        /// CalculateDownloadFile both iterate it, so a null list makes them throw.
        /// </summary>
        private GartaTix.EntityCLR.LiveUpdate.SoftVersion[] liveUpdateInfoList;
        public GartaTix.EntityCLR.LiveUpdate.SoftVersion[] LiveUpdateInfoList
        {
            get { return liveUpdateInfoList; }
            set { liveUpdateInfoList = value; }
        }
        public string CurrentVersion { get; set; }
        /// <summary>
        /// Run skips the server check when CurrentVersion equals or exceeds this version, and
        /// StartCheckVersion only counts entries at or above it.
        /// </summary>
        public string ServerSupportVersion { get; set; }

        /// <summary>
        /// The form exists before Run so the view state set in Run and CheckVersionThread has an
        /// object to land on.
        /// </summary>
        internal LiveUpdateController()
        {
            statusForm = new LiveUpdateStatusForm();
        }


        /// <summary>
        /// 启动升级主画面
        /// </summary>
        internal void Run()
        {
            try
            {
                LogShow.Debug("启动升级主画面-Start");
                // A null CurrentVersion throws here and is only logged, so the form is never
                // shown. Equal versions open the form straight on the complete view with message
                // type New, with no server contact.
                if (LiveUpdateProgram.Controller.CurrentVersion.Equals(LiveUpdateProgram.Controller.ServerSupportVersion))
                {
                    LiveUpdateProgram.Controller.NeedLiveUpdate = false;
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Complete;                    
                    LiveUpdateProgram.Controller.StatusForm.CompleteViewMessageType = "New";
                }
                else
                {
                    if (IsNewerVersion(LiveUpdateProgram.Controller.CurrentVersion, LiveUpdateProgram.Controller.ServerSupportVersion))
                    {
                        LiveUpdateProgram.Controller.NeedLiveUpdate = false;
                        LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Complete;                        
                        LiveUpdateProgram.Controller.StatusForm.CompleteViewMessageType = "Hight";
                    }
                    else
                    {
                        LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Status;
                        //进行版本检查
                        Thread checkThread = new Thread(new ThreadStart(CheckVersionThread));
                        // The check downloads the manifest on its own thread while this thread
                        // enters Application.Run below; the thread then writes its result onto the
                        // form.
                        checkThread.Start();
                    }
                }
                // Blocks the main thread until the status form closes; Exit is the shown path that
                // closes it.
                Application.Run(statusForm);
            }
            catch (Exception ex)
            {
                LogShow.Error("LiveUpdateController.Run failed,", ex);
            }
            finally
            {
                LogShow.Debug("启动升级主画面-end");
            }
        }
        /// <summary>
        /// 进行版本检查
        /// </summary>
        internal void CheckVersionThread()
        {
            LogShow.Debug("进行版本检查-Start");
            // CheckVersion catches its own errors, so failures arrive here as CheckFaild rather
            // than as exceptions.
            LiveUpdateCheckState checkState = LiveUpdateProgram.Controller.CheckVersion();
            LogShow.Debug("进行版本检查-End");
            // No update and failure both clear NeedLiveUpdate and show the complete view.
            // NeedUpdate and MustUpdate both show the dialog, passing which one applies so the
            // form can tell them apart.
            switch (checkState)
            {
                case LiveUpdateCheckState.NeedNotUpdate://版本相同
                    LogShow.Debug("启动升级完成画面-Start");
                    LiveUpdateProgram.Controller.NeedLiveUpdate = false;
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Complete;
                    LogShow.Debug("启动升级完成画面-End");
                    break;
                case LiveUpdateCheckState.NeedUpdate:
                    LogShow.Debug("启动升级确认画面 NeedUpdate-Start");
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateCheckState = LiveUpdateCheckState.NeedUpdate;
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Dialog;
                    LogShow.Debug("启动升级确认画面 NeedUpdate-End");
                    break;
                case LiveUpdateCheckState.MustUpdate:
                    LogShow.Debug("启动升级确认画面 MustUpdate-Start");
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateCheckState = LiveUpdateCheckState.MustUpdate;
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Dialog;
                    LogShow.Debug("启动升级确认画面 MustUpdate-End");
                    break;
                case LiveUpdateCheckState.CheckFaild:
                    LiveUpdateProgram.Controller.NeedLiveUpdate = false;
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Complete;
                    LiveUpdateProgram.Controller.StatusForm.CompleteViewMessageType = "Faild";
                    //版本检查失败画面 
                    break;
                default:
                    break;
            }
        }








        internal void StartUpdate()
        {

            // Does nothing unless NeedLiveUpdate is true; CheckVersionThread clears it for the
            // no-update and failure outcomes.
            if (!NeedLiveUpdate)
            {
                return;
            }

            //启动BackgroundWorker等待更新文件的下载
            bw = new BackgroundWorker();
            //设置BackgroundWorker可以异步执行操作
            bw.DoWork += new DoWorkEventHandler(DoWork);
            //设置BackgroundWorker报告进度变化
            bw.WorkerReportsProgress = true;
            //设置BackgroundWorker进度变化时的事件
            bw.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);

            bw.WorkerSupportsCancellation = true;
            //设置BackgroundWorker执行完成时的事件
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);

            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the
            // synchronization context captured when RunWorkerAsync is called. When StartUpdate
            // runs on the UI thread, those handlers can therefore touch the form directly.
            if (!bw.IsBusy)
            {
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 退出升级程序
        /// </summary>
        internal void Exit()
        {
            // Taking updateLocker makes Exit wait while DoWork holds it. A missing or already
            // disposed form is left alone, so repeated calls do nothing further.
            lock (updateLocker)
            {
                if (StatusForm == null || StatusForm.IsDisposed)
                {
                    return;
                }

                StatusForm.Close();
            }
        }
        #region 判断是否需要更新
        /// <summary>
        /// 【主方法】比较本机和服务器上的版本信息，启动版本确认画面
        /// </summary>
        public LiveUpdateCheckState CheckVersion()
        {
            try
            {
                // An empty path from a failed download makes InitLiveUpdateInfoList return false
                // without filling the list. Its result is ignored, so StartCheckVersion works on
                // whatever list is present, and a null one throws into the catch below, giving
                // CheckFaild.
                versionFilePath = GetUpdateFileFromServer();
                InitLiveUpdateInfoList();
                return StartCheckVersion();
            }
            catch (Exception ex)
            {
                LogShow.Error("LiveUpdateController.CheckVersion failed", ex);
                return LiveUpdateCheckState.CheckFaild;
            }
            finally
            {
                LogShow.Debug("LiveUpdateController.CheckVersion Need LiveUpdate: " + NeedLiveUpdate);
            }
        }

        public static LiveUpdateCheckState StartCheckVersion()
        {
            LiveUpdateCheckState result = LiveUpdateCheckState.NeedNotUpdate;

            foreach (SoftVersion version in LiveUpdateProgram.Controller.LiveUpdateInfoList)
            {
                if (IsNewerVersion(version.ServerVersion, LiveUpdateProgram.Controller.CurrentVersion) && IsSameOrNewerVersion(version.ServerVersion, LiveUpdateProgram.Controller.ServerSupportVersion))
                {
                    if (version.MustUpdate)
                    {
                        result = LiveUpdateCheckState.MustUpdate;
                        break;
                    }
                    else
                    {
                        result = LiveUpdateCheckState.NeedUpdate;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when version is strictly above baseVersion. The base goes first because Compare
        /// returns 1 when its first argument is lower. Unparseable strings become partly or fully
        /// zero in the constructor, so they are compared rather than thrown.
        /// </summary>
        private static bool IsNewerVersion(string version, string baseVersion)
        {
            return APPVersionInfo.Compare(new APPVersionInfo(baseVersion), new APPVersionInfo(version)) > 0;
        }

        /// <summary>
        /// Like IsNewerVersion but also true when both strings parse to the same four parts.
        /// </summary>
        private static bool IsSameOrNewerVersion(string version, string baseVersion)
        {
            return APPVersionInfo.Compare(new APPVersionInfo(baseVersion), new APPVersionInfo(version)) >= 0;
        }

        /// <summary>
        /// Downloads the manifest from LiveUpdateURL to the fixed local path and returns that path.
        /// If the download throws, it logs and returns an empty string.
        /// </summary>
        private string GetUpdateFileFromServer()
        {
            WebClientUtil util = new WebClientUtil();

            try
            {
                util.DownloadFile(LiveUpdateURL, SystemFilePath.FilePathLiveUpdates);
            }
            catch (Exception ex)
            {
                LogShow.Error("LiveUpdateController.GetUpdateFileFromServer failed", ex);
                return string.Empty;
            }

            return SystemFilePath.FilePathLiveUpdates;
        }

        /// <summary>
        /// Reads the manifest as Updates records and takes the SoftVersions of the first UpdateInfo
        /// whose SoftName equals CurrentSoft. Returns false only when the file is missing; no match
        /// returns true with the list untouched.
        /// </summary>
        private bool InitLiveUpdateInfoList()
        {
            if (!File.Exists(versionFilePath))
            {
                return false;
            }
            XmlEntityProvider provider = new XmlEntityProvider();
            //读取自动更新文件，对应的当前的软软件的需要更新文件的信息
            List<Updates> updatesList = provider.Read<Updates>(versionFilePath, System.Text.Encoding.UTF8, false);

            bool find = false;
            foreach (Updates info in updatesList)
            {
                foreach (UpdateInfo updateInfo in info.UpdateInfos)
                {
                    if (updateInfo.SoftName == CurrentSoft)
                    {
                        find = true;

                        // A match whose first version is null leaves the list as it was. An empty
                        // SoftVersions array throws on this index and reaches CheckVersion's
                        // catch.
                        if (updateInfo.SoftVersions[0] != null)
                        {
                            LiveUpdateProgram.Controller.liveUpdateInfoList = updateInfo.SoftVersions;
                        }
                    }
                    // The find flag breaks both loops, so later matches for the same soft are not
                    // considered.
                    if (find)
                    {
                        break;
                    }
                }

                if (find)
                {
                    break;
                }
            }
            return true;
        }
        #endregion

        #region 文件处理
        /// <summary>
        /// Collects UpdateFiles from every entry that StartCheckVersion would count, keeping one
        /// file per FileName and FolderType pair; the first entry in list order wins. Example: if
        /// 1.1 and 1.2 both list the same name and folder type, only the 1.1 object is kept. Any
        /// exception yields false with the list partly built, and DoWork ignores the return value.
        /// </summary>
        public static bool CalculateDownloadFile()
        {
            bool result = false;
            try
            {

                LiveUpdateProgram.Controller.LiveUpdateFileInfoList = new List<UpdateFile>();
                foreach (SoftVersion version in LiveUpdateProgram.Controller.LiveUpdateInfoList)
                {
                    if (IsNewerVersion(version.ServerVersion, LiveUpdateProgram.Controller.CurrentVersion) && IsSameOrNewerVersion(version.ServerVersion, LiveUpdateProgram.Controller.ServerSupportVersion))
                    {
                        if (version.UpdateFiles != null)
                        {
                            foreach (UpdateFile finfo in version.UpdateFiles)
                            {
                                if (LiveUpdateProgram.Controller.LiveUpdateFileInfoList.FindAll((s) => s.FileName == finfo.FileName && s.FolderType == finfo.FolderType).Count == 0)
                                {
                                    LiveUpdateProgram.Controller.LiveUpdateFileInfoList.Add(finfo);
                                }
                            }
                        }

                    }
                }
                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Extracts a zip into a fixed-name folder inside the directory that holds UnZipDir, so
        /// UnZipDir is treated as a file path whose parent is the target. Returns an empty string
        /// on success or an error message otherwise. DoWork passes the zip's own path, so entries
        /// land in that folder under DirBin.
        /// </summary>
        public static string UnMakeZipFile(string zipfilename, string UnZipDir, string password)
        {
            if (!System.IO.File.Exists(zipfilename))//文件是否存在                                              
            {
                System.IO.File.Delete(UnZipDir);
                return "待解压文件路径不存在!";
            }
            ZipInputStream s = new ZipInputStream(System.IO.File.OpenRead(zipfilename));
            if (!string.IsNullOrEmpty(password))
            {
                s.Password = password; //解压密码
            }
            try
            {

                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (System.IO.Directory.Exists(UnZipDir))
                        System.IO.Directory.CreateDirectory(UnZipDir);

                    string directoryName = System.IO.Path.GetDirectoryName(UnZipDir);  //得到该文件所在文件夹的完全路径                                                  
                    string pathToZip = System.IO.Path.GetDirectoryName(theEntry.Name); //得到该文件所在文件夹的相对路径
                    string fileName = System.IO.Path.GetFileName(theEntry.Name);       //    得到该文件名                                                       
                    // Replacing ':' stops an entry such as a drive-qualified path from being
                    // rooted, which would make Path.Combine discard the tool folder.
                    pathToZip = pathToZip.Replace(":", "$");
                    //完全拼接出文件所在文件夹的完全路径
                    string toolDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(directoryName, "营销工具箱"));
                    // Both paths are made absolute and compared with a trailing separator. Entries
                    // whose '..' segments climb out are rejected, and a sibling folder whose name
                    // merely starts with the tool folder's name does not pass as a prefix. The
                    // throw is caught below and returned as the message, and files extracted
                    // before it stay in place.
                    string entryDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(toolDirectory, pathToZip));
                    //--只解压到营销工具箱文件夹之内
                    if (!(entryDirectory + System.IO.Path.DirectorySeparatorChar).StartsWith(toolDirectory + System.IO.Path.DirectorySeparatorChar))
                    {
                        throw new Exception("文件不在营销工具箱文件夹之内：" + theEntry.Name);
                    }
                    System.IO.Directory.CreateDirectory(entryDirectory);
                    // Directory entries have an empty file name and only create their folder.
                    if (fileName != String.Empty) //如果不是文件夹而是文件，则开始解压
                    {
                        // File.Create replaces any existing file. The loop copies the current
                        // entry in 2048-byte chunks until Read returns 0 at the entry's end.
                        using (System.IO.FileStream fs = System.IO.File.Create(System.IO.Path.Combine(entryDirectory, fileName)))
                        {
                            int size = 2048;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    fs.Write(data, 0, size);
                                }
                                else
                                    break;
                            }
                        }
                    }
                }
                s.Close();
            }
            catch (Exception ex)
            {
                // Errors become the returned message rather than exceptions; callers detect
                // success by comparing the result with an empty string.
                return ex.Message;
            }
            finally
            {
                s.Close();
            }
            return "";


        }

        #endregion
        /// <summary>
        /// BackgroundWorker的DoWwork方法，进行下载和复制工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Holds updateLocker throughout, so Exit cannot close the form mid-update.
            lock (updateLocker)
            {
                try
                {
                    LogShow.Debug("LiveUpdate DoWork Start。");

                    System.Threading.Thread.Sleep(2000);
                    WebClientUtil webClient = new WebClientUtil();
                    // Rebuilds LiveUpdateFileInfoList. Each listed file then goes through
                    // download, copy to DirBin, unzip and delete under one fixed archive name, so
                    // each file's archive overwrites the previous one's.
                    CalculateDownloadFile();
                    int i = 1;
                    int count = LiveUpdateProgram.Controller.LiveUpdateFileInfoList.Count;
                    int percent = 0;
                    foreach (UpdateFile fileInfo in LiveUpdateProgram.Controller.LiveUpdateFileInfoList)
                    {
                        System.Threading.Thread.Sleep(1000);
                        LogShow.Debug("LiveUpdate 开始更新" + fileInfo.FileName);
                        if (!Directory.Exists(SystemFilePath.DirDownload))
                        {
                            Directory.CreateDirectory(SystemFilePath.DirDownload);
                        }

                        // Every FilePath is downloaded to the same local zip name. A download
                        // failure throws out of the loop and skips the remaining files, while the
                        // finally still marks the view complete.
                        webClient.DownloadFile(fileInfo.FilePath, Path.Combine(SystemFilePath.DirDownload, "营销工具箱.zip"));
                        #region 进度提示

                        // Integer percent of files processed: with 4 files it reports 25, 50, 75
                        // and 100. count is nonzero here because the loop only runs when the list
                        // has items.
                        percent = i * 100 / count;
                        UpgradeProgressInfo info = new UpgradeProgressInfo { File = fileInfo, ProgressPercentage = percent, CurrentFileNumber = i, TotalFileNumber = count, ActionState = DOWNLOADING };
                        LogShow.Debug("LiveUpdate DoWork  ReportProgress :" + percent.ToString());
                        // The same info object is reported as downloading, then switched to
                        // copying and reported again.
                        bw.ReportProgress(percent, info);
                        info.ActionState = COPYING;
                        bw.ReportProgress(percent, info);
                        #endregion

                        // For a soft other than the main system, the file carries CurrentSoft as
                        // its target folder.
                        if (CurrentSoft != ServiceLocator.CurrentSystemInfo.SystemInfo.Name)//非主程序的时候需要设置目标文件夹
                        {
                            fileInfo.CurrentSoftFolder = CurrentSoft;
                        }
                        // CopyFile decides from CopyMode whether the archive is really copied; the
                        // downloaded archive is removed only when CopyFile reports success.
                        fileInfo.Updated = CopyFile(Path.Combine(SystemFilePath.DirDownload, "营销工具箱.zip"), Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip"), fileInfo.CopyMode);
                        //--copy成功将下载的文件删除
                        if (fileInfo.Updated)
                        {
                            File.Delete(Path.Combine(SystemFilePath.DirDownload, "营销工具箱.zip"));
                        }
                        //--复制过来的文件解压失败时视为未更新
                        if (UnMakeZipFile(Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip"),
                              Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip"), null) != "" && File.Exists(Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip")))
                        {
                            // Updated is cleared only when unzipping returns an error and the
                            // copied archive exists; the copied archive is deleted on the next
                            // line either way.
                            fileInfo.Updated = false;
                        }
                        File.Delete(Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip"));
                        i += 1;
                        LogShow.Debug("LiveUpdate 更新文件完成。");



                    }//end foreach
                }
                catch (Exception ex)
                {
                    LogShow.Error("LiveUpdateController.DoWork failed,", ex);
                }
                finally
                {
                    // Runs even after an exception, so the form shows the complete view on every
                    // path through DoWork.
                    LiveUpdateProgram.Controller.StatusForm.LiveUpdateViewState = LiveUpdateViewState.Complete;
                    LiveUpdateProgram.Controller.StatusForm.CompleteViewMessageType = "Complete";
                    LogShow.Debug("LiveUpdate DoWork End。");
                }
            }
        }

        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                LogShow.Debug("LiveUpdate ProgressChanged Start。");

                // UserState is the UpgradeProgressInfo built in DoWork; the as cast passes null
                // for any other state.
                statusForm.ReportProgress(e.UserState as UpgradeProgressInfo);
            }
            catch (Exception ex)
            {
                LogShow.Error("LiveUpdateController.ProgressChanged failed,", ex);
            }
            finally
            {

                LogShow.Debug("LiveUpdate ProgressChanged End。");
            }
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                LogShow.Debug("LiveUpdate RunWorkerCompleted Start。");
                // If any file has Updated false, the run is marked as needing refresh and waits
                // for matching programs to close. Otherwise the manifest file is removed and the
                // new version recorded.
                LogShow.Info("判断是否存在未更新的文件。");
                //判断是否有未更新的文件
                if (LiveUpdateFileInfoList.FindAll(file => !file.Updated).Count > 0)//有需要跟新，而未更新的文件
                {
                    this.NeedRefresh = true;
                    LogShow.Info("存在未更新的文件");
                    // Blocks this thread with repeated message boxes until no process of the
                    // system remains.
                    CheckUnClosedProcess();
                    LogShow.Debug("开始保存LiveUpdates.xml");                    
                    LogShow.Debug("完成保存LiveUpdates.xml");
                }
                else
                {

                    File.Delete(versionFilePath);
                    //更新成功后修改主配置文件的系统版本

                    if (CurrentSoft == ServiceLocator.CurrentSystemInfo.SystemInfo.Name)
                    {
                        // The main system stores the first manifest entry's ServerVersion in its
                        // settings file; other softs record ServerSupportVersion in the client
                        // versions file.
                        Settings setting = XmlUtil.XmlDeserialize<Settings>(XmlUtil.GetXML(SystemFilePath.FilePathSystemConfigSetting), "Settings");
                        setting.SystemInfo.Version = liveUpdateInfoList[0].ServerVersion;
                        //--保存到文件
                        XmlUtil.SaveSystemConfig(setting);
                    }
                    else
                    {
                        XmlUtil.UpdateXML(SystemFilePath.FilePathClientSoftsVersion, LiveUpdateProgram.Controller.CurrentSoft, LiveUpdateProgram.Controller.ServerSupportVersion, "1");
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are shown and logged, and the finally still calls Exit, so the form
                // closes and Application.Run returns.
                MessageBox.Show(ex.ToString());
                LogShow.Error(ex.ToString(), ex);
            }
            finally
            {
                LogShow.Debug("LiveUpdate RunWorkerCompleted End。");
                Exit();
            }
        }

        private static void StartRefreshProcess(string fileName)
        {
        }

        public void StartRefreshProcess(string fileName, string version)
        {
        }

        #region 开始复制文件线程控制
        /// <summary>
        /// A plain SynchronizationContext, whose Send runs the callback directly on the calling
        /// thread, so CopyFile's message box appears on the worker thread.
        /// </summary>
        private static System.Threading.SynchronizationContext syncContext = new System.Threading.SynchronizationContext();

        /// <summary>
        /// Returns whether the file counts as updated. DownOnly succeeds without copying and a
        /// missing source fails. CreateOnly skips an existing target, OverWrite skips a missing
        /// target, and every other case copies with overwrite.
        /// </summary>
        private static bool CopyFile(string sourceFileName, string destFileName, LiveUpdateFileCopyMode mode)
        {
            try
            {
                //--如果为仅是下载则返回OK
                if (mode == LiveUpdateFileCopyMode.DownOnly)
                {
                    return true;
                }
                else
                {
                    // Read-only flags are cleared on the source and, when it will be replaced, on
                    // the target, because File.Copy with overwrite fails on a read-only target.
                    if (File.Exists(sourceFileName))
                    {
                        FileInfo _fileInfo = new FileInfo(destFileName);
                        if (!_fileInfo.Directory.Exists)
                        {
                            //--目标目录不存在就建立
                            DirectoryInfo _directoryInfo = Directory.CreateDirectory(_fileInfo.DirectoryName);
                            if (!_directoryInfo.Exists)
                            {
                                return false;
                            }
                        }

                        //--下载到Temp目录的文件去掉只读属性
                        File.SetAttributes(sourceFileName, FileAttributes.Normal);

                        if (File.Exists(destFileName))
                        {
                            // CreateOnly never replaces an existing target and still reports
                            // success.
                            if (mode == LiveUpdateFileCopyMode.CreateOnly)
                            {
                                return true;
                            }
                            else
                            {
                                //--目标文件也去掉只读属性
                                File.SetAttributes(destFileName, FileAttributes.Normal);
                            }
                        }
                        else
                        {
                            // OverWrite only replaces: with no existing target it reports success
                            // without copying.
                            if (mode == LiveUpdateFileCopyMode.OverWrite)
                            {
                                return true;
                            }
                        }
                        File.Copy(sourceFileName, destFileName, true);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any IO failure, such as a locked target, shows a message asking for manual
                // replacement and returns false, which DoWork stores in Updated.
                SyncExec(delegate(object state)
                {
                    MessageBox.Show(string.Format("由于软件升级程序正在调用某些{0}请在升级程序结束后手动对{1}进行替换，谢谢！", sourceFileName, sourceFileName), "提示");
                });

                LogShow.Info("LiveUpdateController.CopyFiles failed", ex);
                return false;
            }
        }
        /// <summary>
        /// Rewraps any exception from the callback with only its message, dropping the original
        /// type and stack.
        /// </summary>
        private static void SyncExec(System.Threading.SendOrPostCallback callback)
        {
            try
            {
                syncContext.Send(callback, null);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Shows a blocking prompt, then checks again a second later, until CheckBTPTools finds no
        /// matching process; there is no upper bound on the number of rounds.
        /// </summary>
        private void CheckUnClosedProcess()
        {
            List<string> runApp = CheckBTPTools();
            while (runApp.Count > 0)
            {
                string upProcess = string.Join("\n", runApp.ToArray());
                MessageBox.Show(string.Format("以下程序正在运行，请关闭后按确定继续升级：\n{0}", upProcess), "提示");
                Thread.Sleep(1000);
                runApp = CheckBTPTools();
            }
        }

        /// <summary>
        /// Lists processes whose name starts with the system name, excluding names that contain
        /// LiveUpdate; the process with Id 0 is skipped.
        /// </summary>
        private static List<string> CheckBTPTools()
        {
            List<string> result = new List<string>();
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.Id != 0)
                {
                    if (process.ProcessName.IndexOf(ServiceLocator.CurrentSystemInfo.SystemInfo.Name) == 0 && !process.ProcessName.Contains("LiveUpdate"))
                    {
                        result.Add(process.ProcessName);
                    }

                }

            }

            return result;
        }
    }
    /// <summary>
    /// WebClient的工具类
    /// </summary>
    public class WebClientUtil
    {
        GartaTix.Utility.Common.SystemSettingsInfo info;

        System.Net.WebClient download = new System.Net.WebClient();

        /// <summary>
        /// Reads the system soft settings into info. A failure is only logged, and downloads still
        /// work because DownloadFile uses only the WebClient.
        /// </summary>
        public WebClientUtil()
        {
            try
            {
                this.info = XmlUtil.XmlDeserialize<GartaTix.Utility.Common.SystemSettingsInfo>(XmlUtil.GetXML(SystemFilePath.FilePathSystemSoftSetting), "SystemSettings");

            }
            catch (Exception ex)
            {
                LogShow.Error("WebClientUtil SystemSettings failed", ex);
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="address"></param>
        /// <param name="fileName"></param>
        public void DownloadFile(string address, string fileName)
        {
            // WebClient.DownloadFile blocks until done and throws on failure; the callers above
            // catch the exception.
            download.DownloadFile(address, fileName);
        }
    }
}
