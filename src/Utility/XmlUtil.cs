/*
 * Reads and writes the program's XML files. Text is read as UTF-8 and given to XmlSerializer with
 * an explicit root name, the system config is serialized back in full, and the client softs
 * version file is edited in place through XmlDocument.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GartaTix.EntityCLR;
using GartaTix.Utility.Conf;

namespace GartaTix.Utility.Common
{
    /// <summary>
    /// XML文件的读写
    /// </summary>
    public static class XmlUtil
    {
        public static string GetXML(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        public static T XmlDeserialize<T>(string xml, string rootName)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // The explicit root name lets the element name differ from the type name; for
                // Settings the caller passes Settings. A new serializer is built on each call.
                return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(rootName)).Deserialize(reader);
            }
        }

        /// <summary>
        /// 保存系统配置文件
        /// </summary>
        public static void SaveSystemConfig(Settings setting)
        {
            // Passing false truncates and rewrites the whole file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(SystemFilePath.FilePathSystemConfigSetting, false, Encoding.UTF8))
            {
                new XmlSerializer(typeof(Settings)).Serialize(writer, setting);
            }
        }

        /// <summary>
        /// 修改客户端软件版本文件中该软件的版本和标志，没有该软件时追加
        /// </summary>
        public static void UpdateXML(string path, string softName, string version, string flag)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement soft = null;
            // Every Soft element anywhere below the root is checked, and when several share the
            // name, the last one wins.
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("Soft"))
            {
                if (element.GetAttribute("Name") == softName)
                {
                    soft = element;
                }
            }
            // When no element matches, a new Soft is appended to the root. After one update of a
            // new soft, the tests expect exactly one Soft with Name, Version and Flag.
            if (soft == null)
            {
                soft = doc.CreateElement("Soft");
                soft.SetAttribute("Name", softName);
                doc.DocumentElement.AppendChild(soft);
            }
            soft.SetAttribute("Version", version);
            soft.SetAttribute("Flag", flag);
            doc.Save(path);
        }
    }

    /// <summary>
    /// 系统设置（SystemSettings.xml）
    /// </summary>
    [Serializable]
    public class SystemSettingsInfo
    {
    }
}
