/*
 * Loads the system config file into the shared ServiceLocator slot once, and later callers read
 * CurrentSystemInfo instead of parsing again.
 */
using GartaTix.EntityCLR;
using GartaTix.Utility.Common;
using GartaTix.Utility.Conf;

namespace GartaTix.Utility
{
    /// <summary>
    /// 启动时的初始化处理
    /// </summary>
    public static class StartingUtil
    {
        /// <summary>
        /// 从系统配置文件读取系统信息
        /// </summary>
        public static void InitializeSystemInfo(bool reload)
        {
            if (ServiceLocator.CurrentSystemInfo == null || reload)
            {
                // A missing or malformed file throws here, and the earlier value stays in place
                // because the assignment never happens.
                ServiceLocator.CurrentSystemInfo = XmlUtil.XmlDeserialize<Settings>(XmlUtil.GetXML(SystemFilePath.FilePathSystemConfigSetting), "Settings");
            }
        }
    }

    /// <summary>
    /// 当前的系统信息
    /// </summary>
    public static class ServiceLocator
    {
        public static Settings CurrentSystemInfo { get; set; }
    }
}
