/*
 * Plain serializable data shapes for live updating. The server list nests them as Updates, then
 * one UpdateInfo per soft, then one SoftVersion per version, then one UpdateFile per file, and the
 * tests' XML uses element names equal to the property names for XmlSerializer. The progress,
 * check-state and view-state types carry results from an update run to the status form.
 */
using System;

namespace GartaTix.EntityCLR.LiveUpdate
{
    /// <summary>
    /// 服务器上的自动更新文件（LiveUpdates.xml）
    /// </summary>
    [Serializable]
    public class Updates
    {
        public UpdateInfo[] UpdateInfos { get; set; }
    }

    /// <summary>
    /// 一个软件的各版本
    /// </summary>
    [Serializable]
    public class UpdateInfo
    {
        public string SoftName { get; set; }
        public SoftVersion[] SoftVersions { get; set; }
    }

    [Serializable]
    public class SoftVersion
    {
        public string ServerVersion { get; set; }
        /// <summary>
        /// Filled from the text true or false, which is how the tests write it.
        /// </summary>
        public bool MustUpdate { get; set; }
        public UpdateFile[] UpdateFiles { get; set; }
    }

    /// <summary>
    /// 需要更新的文件
    /// </summary>
    [Serializable]
    public class UpdateFile
    {
        public string FileName { get; set; }
        public string FolderType { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// When the XML has no CopyMode element, the property keeps the enum default, Always,
        /// because it is the first member with value 0.
        /// </summary>
        public LiveUpdateFileCopyMode CopyMode { get; set; }
        public string CurrentSoftFolder { get; set; }
        public bool Updated { get; set; }
    }

    /// <summary>
    /// 文件的复制方式
    /// </summary>
    public enum LiveUpdateFileCopyMode
    {
        //--总是复制
        Always,
        //--仅下载
        DownOnly,
        //--目标文件不存在时复制
        CreateOnly,
        //--目标文件存在时覆盖
        OverWrite
    }

    /// <summary>
    /// 更新进度
    /// </summary>
    public class UpgradeProgressInfo
    {
        public UpdateFile File { get; set; }
        /// <summary>
        /// The status form writes this straight into ProgressBar.Value, so it must stay within the
        /// bar's default range of 0 to 100.
        /// </summary>
        public int ProgressPercentage { get; set; }
        public int CurrentFileNumber { get; set; }
        public int TotalFileNumber { get; set; }
        public string ActionState { get; set; }
    }

    public enum LiveUpdateCheckState
    {
        NeedNotUpdate,
        NeedUpdate,
        MustUpdate,
        CheckFaild
    }

    /// <summary>
    /// Selects what the status form shows: Status shows the progress bar, Dialog shows the update
    /// button and Complete shows the close button.
    /// </summary>
    public enum LiveUpdateViewState
    {
        Status,
        Dialog,
        Complete
    }
}
