/*
 * Runs full updates against a server folder of zip files reached through file URLs, then checks
 * what gets unpacked, what is cleaned up and which version files are rewritten. xUnit creates one
 * instance per test, so every test captures the original system config and client softs text.
 * Dispose writes that text back, deletes the local list and the zip beside the program, and
 * removes the unpack, download and server folders. Each zip holds one entry whose content is its
 * own name, so a test can tell which zip an unpacked file came from.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using GartaTix.Utility.Conf;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GartaTix.LiveUpdate.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The folder under the program directory where the tests look for unpacked files.
        /// </summary>
        private readonly string toolDir = Path.Combine(SystemFilePath.DirBin, "营销工具箱");
        private readonly string systemConfig = File.ReadAllText(SystemFilePath.FilePathSystemConfigSetting);
        private readonly string clientSofts = File.ReadAllText(SystemFilePath.FilePathClientSoftsVersion);

        public UpdateTests()
        {
            Directory.CreateDirectory(UpdaterWindow.ServerDir);
        }

        public void Dispose()
        {
            File.WriteAllText(SystemFilePath.FilePathSystemConfigSetting, systemConfig);
            File.WriteAllText(SystemFilePath.FilePathClientSoftsVersion, clientSofts);
            File.Delete(SystemFilePath.FilePathLiveUpdates);
            File.Delete(Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip"));
            foreach (string dir in new[] { toolDir, SystemFilePath.DirDownload, UpdaterWindow.ServerDir })
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// Writes the zip with SharpZipLib. An entry name with a slash, such as sub/a.txt, is
        /// stored as a path inside the archive.
        /// </summary>
        private string Zip(string path, string entryName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                zip.PutNextEntry(new ZipEntry(entryName));
                byte[] data = Encoding.UTF8.GetBytes(entryName);
                zip.Write(data, 0, data.Length);
            }
            return new Uri(path).AbsoluteUri;
        }

        private string Version(string serverVersion, string entryName, string copyMode)
        {
            // copyMode is raw XML inserted after FilePath, and an empty string leaves CopyMode out
            // of the entry.
            return "<SoftVersion><ServerVersion>" + serverVersion + "</ServerVersion><UpdateFiles><UpdateFile><FileName>" + entryName + ".zip</FileName>"
                + "<FilePath>" + Zip(Path.Combine(UpdaterWindow.ServerDir, entryName + ".zip"), entryName) + "</FilePath>" + copyMode + "</UpdateFile></UpdateFiles></SoftVersion>";
        }

        /// <summary>
        /// 启动升级程序，在确认画面按“更新”
        /// </summary>
        private UpdaterWindow StartUpdate(string soft, params string[] versions)
        {
            string url = UpdaterWindow.WriteLiveUpdates("<UpdateInfo><SoftName>" + soft + "</SoftName><SoftVersions>" + string.Concat(versions) + "</SoftVersions></UpdateInfo>");
            UpdaterWindow window = UpdaterWindow.Run(soft, "1.0.0.1", "1.0.0.2", url);
            window.Click("updateButton");
            return window;
        }

        private void Update(string soft, params string[] versions)
        {
            StartUpdate(soft, versions).WaitClosed();
        }

        private string[] Unpacked()
        {
            // Lists only top-level file names, sorted, so files in subfolders such as sub are not
            // counted. A missing folder reads as empty.
            return Directory.Exists(toolDir) ? Directory.GetFiles(toolDir).Select(Path.GetFileName).OrderBy(name => name).ToArray() : new string[0];
        }

        private static string MainProgramVersion()
        {
            return XDocument.Load(SystemFilePath.FilePathSystemConfigSetting).Root.Element("SystemInfo").Element("Version").Value;
        }

        [Fact]
        public void UpdateUnpacksTheNewerVersionsAndRecordsTheMainProgramsVersion()
        {
            Update("GartaTix", Version("1.0.0.3", "a.txt", ""), Version("1.0.0.2", "sub/a.txt", ""), Version("1.0.0.1", "c.txt", ""));

            Assert.Equal(new[] { "a.txt" }, Unpacked());
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(toolDir, "a.txt")));
            Assert.Equal("sub/a.txt", File.ReadAllText(Path.Combine(toolDir, "sub", "a.txt")));
            // After success, the zip beside the program, the downloaded files and the local list
            // are all expected to be gone.
            Assert.False(File.Exists(Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip")));
            Assert.Empty(Directory.GetFiles(SystemFilePath.DirDownload));
            Assert.False(File.Exists(SystemFilePath.FilePathLiveUpdates));
            Assert.Equal("1.0.0.3", MainProgramVersion());
        }

        [Fact]
        public void AnotherSoftsVersionIsRecordedInTheClientSoftsFile()
        {
            Update("营销工具箱", Version("1.0.0.3", "a.txt", ""));

            XElement soft = XDocument.Load(SystemFilePath.FilePathClientSoftsVersion).Root.Elements("Soft").Single();
            Assert.Equal("营销工具箱", (string)soft.Attribute("Name"));
            Assert.Equal("1.0.0.2", (string)soft.Attribute("Version"));
            Assert.Equal("1", (string)soft.Attribute("Flag"));
            Assert.Equal("1.0.0.1", MainProgramVersion());
        }

        [Theory]
        [InlineData("DownOnly", false, new string[0])]
        [InlineData("CreateOnly", true, new[] { "old.txt" })]
        [InlineData("OverWrite", false, new string[0])]
        [InlineData("OverWrite", true, new[] { "new.txt" })]
        public void TheCopyModeDecidesWhatIsUnpacked(string copyMode, bool targetExists, string[] unpacked)
        {
            if (targetExists)
            {
                // A zip holding old.txt is placed beside the program under the tool-folder name,
                // to act as the existing target.
                Zip(Path.Combine(SystemFilePath.DirBin, "营销工具箱.zip"), "old.txt");
            }
            Update("GartaTix", Version("1.0.0.2", "new.txt", "<CopyMode>" + copyMode + "</CopyMode>"));

            Assert.Equal(unpacked, Unpacked());
            Assert.Equal("1.0.0.2", MainProgramVersion());
        }

        [Theory]
        [InlineData("missing.zip")]
        [InlineData("bad.zip")]
        public void AFailedFileRecordsNoVersionAndTheUserIsAskedToCloseTheMainProgram(string filePath)
        {
            // bad.zip holds text that is not an archive, while missing.zip has no file behind it,
            // so the two cases cover a failed unpack and a failed download.
            File.WriteAllText(Path.Combine(UpdaterWindow.ServerDir, "bad.zip"), "not a zip");
            //--名字以主程序名开头、正在运行的程序
            string mainProgram = Path.Combine(UpdaterWindow.ServerDir, "GartaTixMain");
            File.Copy("/bin/sleep", mainProgram);
            // Running for 60 seconds keeps a process with the main program's name prefix alive
            // while the failure is handled.
            Process main = Process.Start(mainProgram, "60");
            // Replace swaps the generated a.txt zip at the end of FilePath for the chosen file
            // name in the server folder.
            UpdaterWindow window = StartUpdate("GartaTix", Version("1.0.0.3", "a.txt", "").Replace("a.txt.zip</FilePath>", filePath + "</FilePath>"));
            Form message = null;
            // Application.OpenForms is read on the UI thread through Invoke until a form with the
            // prompt caption opens.
            UpdaterWindow.WaitUntil(() => (message = (Form)window.Form.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "提示")))) != null);
            main.Kill();
            main.WaitForExit();
            message.Invoke(new Action(message.Close));
            window.WaitClosed();

            // After the failure, NeedRefresh must be true, nothing is unpacked, the local list is
            // kept and the main version stays 1.0.0.1.
            Assert.True(LiveUpdateProgram.Controller.NeedRefresh);
            Assert.Empty(Unpacked());
            Assert.True(File.Exists(SystemFilePath.FilePathLiveUpdates));
            Assert.Equal("1.0.0.1", MainProgramVersion());
        }
    }
}
