// XmlEntityFramework 的替代实现：原库不在任何包源中，此处只提供 LiveUpdate 调用的 XmlEntityProvider.Read<T>。
// 按指定编码读取 XML 文件，用 System.Xml.Serialization 把根元素映射为 T。
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace XmlEntityFramework
{
    public class XmlEntityProvider
    {
        /// <summary>
        /// 读取 XML 文件中的实体（此替代实现不使用 cache 参数）
        /// </summary>
        public List<T> Read<T>(string path, Encoding encoding, bool cache)
        {
            using (StreamReader reader = new StreamReader(path, encoding))
            {
                return new List<T> { (T)new XmlSerializer(typeof(T)).Deserialize(reader) };
            }
        }
    }
}
