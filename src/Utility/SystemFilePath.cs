/*
 * Fixed paths, all rooted at the application base directory, so the download folder, the update
 * list and the three config files sit beside the executable. They are computed once, when the
 * class is first used.
 */
using System;
using System.IO;

namespace GartaTix.Utility.Conf
{
    /// <summary>
    /// 系统文件路径（主程序的bin目录，即LiveUpdate所在目录）
    /// </summary>
    public static class SystemFilePath
    {
        public static readonly string DirBin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string DirDownload = Path.Combine(DirBin, "Download");
        public static readonly string FilePathLiveUpdates = Path.Combine(DirBin, "LiveUpdates.xml");
        public static readonly string FilePathSystemConfigSetting = Path.Combine(DirBin, "Conf", "SystemConfig.xml");
        public static readonly string FilePathSystemSoftSetting = Path.Combine(DirBin, "Conf", "SystemSettings.xml");
        public static readonly string FilePathClientSoftsVersion = Path.Combine(DirBin, "Conf", "ClientSoftsVersion.xml");
    }
}
