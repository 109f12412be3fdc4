/*
 * Builds a disposable fake update package and install tree under a fixed temp root, and resets the
 * updater's static state so every test starts from the same point. The static constructor points
 * each subject's install-folder setting at Root\install\subject. Each instance constructor wipes
 * Root and repoints Program's package and work folders and the error log. Install, Settings and
 * Cab then lay down product folders, the settings XML, and cabs built with the external gcab tool.
 * RunClosingDialogs and ClickStart run code while a WinForms timer answers each dialog that opens.
 * Because these paths are static and Root is shared, test parallelization is disabled for the
 * whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// テスト用のアップデートパッケージとインストールフォルダ。
    /// Programのパス、エラーログ、設定xmlの静的な状態を初期化する。
    /// </summary>
    public sealed class TestPackage : IDisposable
    {
        /// <summary>
        /// One root for all instances, which is safe only because tests run one at a time.
        /// </summary>
        public static string Root { get; } = Path.Combine(Path.GetTempPath(), "StdbUpdateUsingCabs.Tests");
        public string PackageFolder { get; }

        /// <summary>
        /// 教科ごとのインストールフォルダ(Root\install\教科)をテストアセンブリの設定ファイルに書き込む。
        /// Monoの設定は最初に読んだ値から変わらないため、一度だけ書く。
        /// </summary>
        static TestPackage()
        {
            // Opens the test host's own configuration file so it can be edited and saved.
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            foreach (string subject in UpdateSettingsXmlInfo.Subjects.Keys)
            {
                // Each subject key must already have an appSettings entry, because a missing key
                // yields null here.
                config.AppSettings.Settings[subject].Value = Path.Combine(Root, "install", subject);
            }
            config.Save();
            // Makes the next appSettings read reload the saved file.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public TestPackage()
        {
            // Clears leftovers from an earlier test or an aborted run.
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            PackageFolder = Dir("package");
            Program.ExeFolderPath = PackageFolder;
            // The work folder exists from the start, so a test can check that the updater deletes
            // it.
            Program.TempWorkGuidFolderPath = Dir("work");
            ErrorLog.SetPath(Path.Combine(PackageFolder, "ErrorLog.txt"));
            // Clears the static feature and include lists and IsSystem so one test's settings do
            // not leak into the next; Subjects is left as it is.
            UpdateSettingsXmlInfo.Features.Clear();
            UpdateSettingsXmlInfo.IncludeFilesNameList.Clear();
            UpdateSettingsXmlInfo.IsSystem = null;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        public string Dir(params string[] parts)
        {
            // The parts are joined first and then placed under Root, e.g. ("install", "math")
            // becomes Root\install\math.
            string path = Path.Combine(Root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string WritePackageFile(string name, string text)
        {
            return Write(Path.Combine(PackageFolder, name), text);
        }

        /// <summary>
        /// 設定xml(機能3:print、5:presen)を書いて読み込む
        /// </summary>
        public void Settings(string type, string subjects, params string[] includeFiles)
        {
            string files = string.Concat(includeFiles.Select(name => string.Format("<file name=\"{0}\"/>", name)));
            // type and subjects are inserted unescaped, so a caller can append extra attributes to
            // the update element.
            UpdateSettingsXmlInfo.Read(WritePackageFile("UpdateSettings.xml", string.Format(
                "<settings><update type=\"{0}\"/><subject {1}/>" +
                "<feature index=\"3\" attributename=\"print\" installjudgefile=\"3\\print.exe\"/>" +
                "<feature index=\"5\" attributename=\"presen\" installjudgefile=\"5\\presen.exe\"/>" +
                "<includefile>{2}</includefile></settings>", type, subjects, files)));
        }

        /// <summary>
        /// 教科のインストールフォルダを作る。指定した機能の判定ファイルと、製品Idのinst_package.xmlを置く。
        /// </summary>
        public string Install(string subject, string id, params int[] features)
        {
            string folder = Dir("install", subject);
            foreach (int feature in features)
            {
                // Feature 3 gets print.exe and any other number gets presen.exe, matching the
                // installjudgefile paths written by Settings.
                Write(Path.Combine(folder, feature.ToString(), feature == 3 ? "print.exe" : "presen.exe"), "");
            }
            // The print and presen attributes come from bool.ToString, so they read "True" or
            // "False"; Id and GroupId both take the given id.
            Write(Path.Combine(folder, "Data", "inst_package.xml"), string.Format(
                "<packages CopyFileCheckVer=\"1.0\"><package MasterName=\"m\" Id=\"{0}\" GroupId=\"{0}\" Nendo=\"24\" asoldprint=\"false\" print=\"{1}\" presen=\"{2}\"/></packages>",
                id, features.Contains(3), features.Contains(5)));
            return folder;
        }

        /// <summary>
        /// レイアウトxml(各ファイルは指定した機能だけ、機能フォルダ直下)とgcabで作ったCabファイルを置く。
        /// 各ファイルの中身はCabのバージョンをCopyFileCheckVerに持つxml。
        /// </summary>
        /// <param name="files">ファイル名と機能番号</param>
        public string Cab(string name, string version, params (string fileName, int feature)[] files)
        {
            string source = Dir("cab", name);
            string components = "";
            for (int i = 0; i < files.Length; i++)
            {
                // The index becomes both the staged file name and the guid, e.g. i = 2 gives file
                // _00000002 and guid {0000-0002}, which the layout XML ties to the real file name.
                string guid = i.ToString("D4");
                Write(Path.Combine(source, "_0000" + guid), string.Format("<file CopyFileCheckVer=\"{0}\">{1}</file>", version, files[i].fileName));
                // The doubled braces stay as literal braces in the formatted guid.
                components += string.Format(
                    "<component Name=\"c{0}\" DontCreateDirectory=\"true\"><file id=\"f{0}\" name=\"{1}\" guid=\"{{0000-{2}}}\"/><feature index=\"{3}\"/></component>",
                    i, files[i].fileName, guid, files[i].feature);
            }
            // The layout XML takes the cab's name with .xml, declares features 1 to 5, and carries
            // the cab version at its top.
            WritePackageFile(name + ".xml", string.Format(
                "<update CopyFileCheckVer=\"{0}\"><features><feature index=\"1\"/><feature index=\"2\"/><feature index=\"3\"/><feature index=\"4\"/><feature index=\"5\"/></features>" +
                "<component Name=\"root\">{1}</component></update>", version, components));
            string cabPath = Path.Combine(PackageFolder, name + ".cab");
            // Each path is quoted in case the temp path contains spaces.
            string[] sources = Directory.GetFiles(source).Select(file => "\"" + file + "\"").ToArray();
            // gcab -c creates the archive, -z compresses it and -n stores only the file names,
            // without their folders.
            using (Process gcab = Process.Start(new ProcessStartInfo("gcab", string.Format("-c -z -n \"{0}\" {1}", cabPath, string.Join(" ", sources))) { UseShellExecute = false }))
            {
                gcab.WaitForExit();
                // A nonzero exit code from gcab fails the test at once.
                Assert.Equal(0, gcab.ExitCode);
            }
            return cabPath;
        }

        /// <summary>
        /// 処理を実行し、その間に表示された画面をWinFormsのタイマーで閉じる。
        /// メッセージボックスは本文を記録して閉じ、使用許諾画面はlicenseButtonを押し、
        /// startFormButtonを指定したときは開始画面を記録してそのボタンを押す。
        /// </summary>
        /// <returns>表示されたメッセージボックスの本文と画面名</returns>
        public static List<string> RunClosingDialogs(Action action, string licenseButton = "agreeButton", string startFormButton = null)
        {
            List<string> shown = new List<string>();
            // The WinForms timer only ticks while a message loop is pumping, which happens inside
            // the modal dialogs that the action opens; it checks every 100 ms.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The open forms are copied to a list first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // A form with a private instance field named msgbox_text is treated as a
                        // message box, and that field supplies the recorded text.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null)
                        {
                            shown.Add((string)text.GetValue(form));
                            form.Close();
                        }
                        else if (form is LicenseForm)
                        {
                            shown.Add("LicenseForm");
                            ((Button)form.Controls[licenseButton]).PerformClick();
                        }
                        else if (form is StartUpdateForm && startFormButton != null && form.Visible)
                        {
                            // The Visible check keeps a start form that has been built but not yet
                            // shown from being clicked.
                            shown.Add("StartUpdateForm");
                            ((Button)form.Controls[startFormButton]).PerformClick();
                        }
                    }
                };
                timer.Start();
                // The action runs on the calling thread, and the timer is disposed once it
                // returns.
                action();
            }
            return shown;
        }

        /// <summary>
        /// 開始画面を表示してアップデート開始ボタンを押す
        /// </summary>
        public static List<string> ClickStart(string licenseButton = "agreeButton")
        {
            return RunClosingDialogs(() =>
            {
                // The form is shown modeless and its start button clicked directly, so the whole
                // update runs inside that click.
                StartUpdateForm form = new StartUpdateForm();
                form.Show();
                ((Button)form.Controls["startButton"]).PerformClick();
                // The update is expected to have disposed the start form by the time the click
                // returns.
                Assert.True(form.IsDisposed);
            }, licenseButton);
        }
    }
}
