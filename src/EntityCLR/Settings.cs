/*
 * Root object of the system config file, read at startup with root name Settings and written back
 * in full by XmlUtil.SaveSystemConfig.
 */
using System;

namespace GartaTix.EntityCLR
{
    /// <summary>
    /// 系统配置文件（SystemConfig.xml）
    /// </summary>
    [Serializable]
    public class Settings
    {
        public SystemInfo SystemInfo { get; set; }
    }

    /// <summary>
    /// 主程序的名称和版本
    /// </summary>
    [Serializable]
    public class SystemInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
