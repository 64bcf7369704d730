/*
 * Parses dotted four-part version strings into numbers, then compares, formats, equates and hashes
 * them. The controller builds two instances from strings and passes them to Compare, so the
 * ordering rule here decides whether an update is offered.
 */
using System;
using System.Text;
using GartaTix.Utility.Common;

namespace GartaTix.LiveUpdate.Business
{
    [Serializable]
    public class APPVersionInfo
    {
        public const char Joint = '.';

        /// <summary>
        /// Splits on the dot and parses the parts in order. Any failure is logged and swallowed:
        /// too few parts, a non-number, or a null input. Parts already parsed keep their values and
        /// the rest stay 0. Example: "1.2" gives Major 1, Minor 2, Build 0, Revision 0. Parts after
        /// the fourth are ignored.
        /// </summary>
        public APPVersionInfo(string version)
        {
            try
            {
                string[] versions = version.Split(Joint);
                Major = int.Parse(versions[0]);
                Minor = int.Parse(versions[1]);
                Build = int.Parse(versions[2]);
                Revision = int.Parse(versions[3]);
            }
            catch (Exception ex)
            {
                LogShow.Error("生成APPVersionInfo【" + version + "】时错误：", ex);
            }

        }

        public static int Compare(APPVersionInfo versionA, APPVersionInfo versionB)
        {
            //--从主版本起取第一个不同的部分进行比较
            int[] partsA = { versionA.Major, versionA.Minor, versionA.Build, versionA.Revision };
            int[] partsB = { versionB.Major, versionB.Minor, versionB.Build, versionB.Revision };
            int part = 0;
            // Stopping at Length - 1 keeps part inside the array when every part matches; Revision
            // is then compared and gives 0.
            while (part < partsA.Length - 1 && partsA[part] == partsB[part])
            {
                part++;
            }
            long versionANo = partsA[part];
            long versionBNo = partsB[part];

            if (versionANo < versionBNo)
            {
                return 1;
            }
            else if (versionANo == versionBNo)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }

        /// <summary>
        /// Yields Major.Minor.Build.Revision, which the constructor parses back into the same four
        /// parts.
        /// </summary>
        public override string ToString()
        {
            StringBuilder info = new StringBuilder();
            info.Append(Major);
            info.Append(Joint);
            info.Append(Minor);
            info.Append(Joint);
            info.Append(Build);
            info.Append(Joint);
            info.Append(Revision);

            return info.ToString();
        }

        /// <summary>
        /// True only when all four parts match, which is the same case in which Compare returns 0.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is APPVersionInfo))
            {
                return false;
            }

            APPVersionInfo objOther = obj as APPVersionInfo;

            if (objOther.Major == Major && objOther.Minor == Minor && objOther.Build == Build && objOther.Revision == Revision)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return Revision + Build * 100 + Minor * 10000 + Major * 1000000;
        }
    }

}
