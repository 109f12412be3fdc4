using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace StdbUpdateUsingCabs
{
    /// <summary>
    /// インストール済み商品のフォルダへアップデートを適用するクラス
    /// </summary>
    public class UpdateFile
    {
        /// <summary>
        /// システムアップデートのCabファイル名(StartUpdateForm.IsSystemUpdateFileIncludeと同じ)
        /// </summary>
        private static readonly string[] SystemCabNames = { "Update0_System.cab", "Update0_Data.cab", "Update0.cab" };

        /// <summary>
        /// アップデートに成功したインストールフォルダ
        /// </summary>
        public List<string> successes = new List<string>();

        /// <summary>
        /// アップデートに失敗したインストールフォルダ
        /// </summary>
        private List<string> failures = new List<string>();

        /// <summary>
        /// インストールしたフォントの数
        /// </summary>
        public int InstallFontCount { get; private set; }

        /// <summary>
        /// アップデート対象のインストールフォルダを取得する。
        /// 設定xmlで指定された教科のうち、設定されたフォルダが存在するもの。
        /// </summary>
        /// <returns>インストールフォルダのリスト</returns>
        private List<string> GetInstallFolders()
        {
            return UpdateSettingsXmlInfo.Subjects.Where(subject => subject.Value)
                .Select(subject => ConfigurationManager.AppSettings[subject.Key])
                .Where(Directory.Exists).ToList();
        }

        /// <summary>
        /// アップデート対象のインストールフォルダの数を取得する
        /// </summary>
        /// <returns>インストールフォルダの数</returns>
        public int GetExistInstallFolderCount()
        {
            return GetInstallFolders().Count;
        }

        /// <summary>
        /// システムアップデートを全てのインストールフォルダに適用し、フォントをインストールする
        /// </summary>
        public void StartSystemUpdateAll()
        {
            List<string> cabPaths = SystemCabNames.Select(name => Path.Combine(Program.ExeFolderPath, name))
                .Where(File.Exists).ToList();
            UpdateAllFolders(cabPaths);

            //フォントのインストール
            InstallFontCount = 0;
            List<string> installedFontNames;
            using (InstalledFontCollection installedFonts = new InstalledFontCollection())
            {
                installedFontNames = installedFonts.Families.Select(family => family.Name).ToList();
            }
            string fontsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
            foreach (KeyValuePair<string, string> font in FontListXml.GetTitleAndFontFilesFromXml(Path.Combine(Program.ExeFolderPath, "FontList.xml")))
            {
                if (installedFontNames.Contains(font.Key))
                {
                    continue;
                }
                try
                {
                    Directory.CreateDirectory(fontsFolderPath);
                    File.Copy(Path.Combine(Program.ExeFolderPath, font.Value), Path.Combine(fontsFolderPath, Path.GetFileName(font.Value)), true);
                    InstallFontCount++;
                }
                catch (Exception e)
                {
                    ErrorLog.Output(string.Format("フォント({0})のインストールに失敗しました。", font.Key), e.Message);
                }
            }
        }

        /// <summary>
        /// データアップデートを全てのインストールフォルダに適用し、
        /// 成功したフォルダのinst_package.xmlにデータのバージョンを書き込む
        /// </summary>
        public void StartDataUpdate()
        {
            List<string> cabPaths = UpdateSettingsXmlInfo.IncludeFilesNameList
                .Where(name => string.Equals(Path.GetExtension(name), ".cab", StringComparison.OrdinalIgnoreCase) &&
                               !SystemCabNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                .Select(name => Path.Combine(Program.ExeFolderPath, name)).ToList();
            UpdateAllFolders(cabPaths);

            foreach (string cabPath in cabPaths)
            {
                VersionAttr dataVersion = DelFileListXml.GetVersionFromXml(Path.ChangeExtension(cabPath, ".xml"));
                string version = dataVersion == null ? null : dataVersion.ToString();
                if (new UpdateVersion(version, version).IsAllZeroVersion())
                {
                    continue;
                }
                foreach (string folder in successes)
                {
                    InstPackageXml instPackageXml = new InstPackageXml(Path.Combine(folder, "Data", "inst_package.xml"));
                    instPackageXml.AddUpdateVersion(instPackageXml.GetItemsInfo().Keys
                        .ToDictionary(id => id, id => new UpdateVersion(version, version)));
                }
            }
        }

        /// <summary>
        /// 全てのインストールフォルダにCabファイルを適用する
        /// </summary>
        /// <param name="cabPaths">Cabファイルのパス</param>
        private void UpdateAllFolders(List<string> cabPaths)
        {
            successes.Clear();
            failures.Clear();
            foreach (string folder in GetInstallFolders())
            {
                UpdateFolder(folder, cabPaths);
            }
        }

        /// <summary>
        /// インストールフォルダにCabファイルを解凍し、不要ファイルの削除と更新ファイルリストのマージを行う
        /// </summary>
        /// <param name="folder">インストールフォルダ</param>
        /// <param name="cabPaths">Cabファイルのパス</param>
        private void UpdateFolder(string folder, List<string> cabPaths)
        {
            //インストールされている機能(判定ファイルが存在するもの)
            List<Feature> installedFeatures = UpdateSettingsXmlInfo.Features
                .Where(feature => !string.IsNullOrEmpty(feature.installJudgeFilePath) &&
                                  File.Exists(Path.Combine(folder, feature.installJudgeFilePath))).ToList();

            foreach (string cabPath in cabPaths)
            {
                foreach (Feature feature in installedFeatures)
                {
                    if (new DecompressOperation(cabPath, folder).Unpacking(feature.index) == -1)
                    {
                        failures.Add(folder);
                        return;
                    }
                }
            }

            DelFileListXml.Read(Path.Combine(Program.ExeFolderPath, "DelFileList.xml"), folder);
            DelFileListXml.Delete();
            AllUpdateFilesXml.Merge(Path.Combine(Program.ExeFolderPath, "AllUpdateFiles.xml"), Path.Combine(folder, "AllUpdateFiles.xml"), false);
            successes.Add(folder);
        }

        /// <summary>
        /// 条件付き削除ファイルリストに従って、全てのインストールフォルダからファイルを削除する
        /// </summary>
        public void RunDelFileListAddConditionsXml()
        {
            foreach (string folder in GetInstallFolders())
            {
                DelFileListAddConditionsXml.Read(Path.Combine(Program.ExeFolderPath, "DelFileListAddConditions.xml"), folder);
                DelFileListAddConditionsXml.Delete();
            }
        }

        /// <summary>
        /// 各インストールフォルダのCacheCreator.exeを実行し、終了を待つ
        /// </summary>
        public void RunCacheCreator()
        {
            foreach (string folder in GetInstallFolders())
            {
                string cacheCreatorPath = Path.Combine(folder, "CacheCreator.exe");
                if (!File.Exists(cacheCreatorPath))
                {
                    continue;
                }
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(cacheCreatorPath) { WorkingDirectory = folder, UseShellExecute = false };
                    using (Process process = Process.Start(startInfo))
                    {
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            throw new UpdateException(string.Format("終了コード:{0}", process.ExitCode));
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorLog.Output(string.Format("キャッシュの作成に失敗しました。({0})", folder), e.Message);
                }
            }
        }

        /// <summary>
        /// アップデート結果を表示し、失敗したフォルダをエラーログに出力する
        /// </summary>
        /// <param name="IsSystem">true:システムアップデート false:データアップデート</param>
        public void ResultOutMessage(bool IsSystem)
        {
            string updateName = IsSystem ? "システム" : "データ";
            string message = string.Format("{0}のアップデート結果\n", updateName);
            if (successes.Count > 0)
            {
                message += "\nアップデートしたフォルダ:\n" + string.Concat(successes.Select(folder => string.Format("・{0}\n", folder)));
            }
            if (failures.Count > 0)
            {
                message += "\nアップデートに失敗したフォルダ:\n" + string.Concat(failures.Select(folder => string.Format("・{0}\n", folder)));
            }
            foreach (string folder in failures)
            {
                ErrorLog.Output(string.Format("{0}のアップデートに失敗しました。", updateName), folder);
            }

            MessageBox.Show(message, "アップデート", MessageBoxButtons.OK,
                failures.Count > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        /// <summary>
        /// 新しいファイルが既存ファイルより新しいバージョンかを判定する。
        /// exe,dllはファイルバージョン、xml,xslはルート要素のCopyFileCheckVerで比較する。
        /// </summary>
        /// <param name="NewFilePath">新しいファイルのパス</param>
        /// <param name="ExistingFilePath">既存ファイルのパス</param>
        /// <param name="IsEqualNewer">true:同じバージョンも新しいとみなす</param>
        /// <returns>新しい場合、またはどちらかのバージョンが取得できない場合はtrue</returns>
        public static bool IsFileNewer(string NewFilePath, string ExistingFilePath, bool IsEqualNewer)
        {
            // Cab内のファイルはGuid名で拡張子がないため、既存ファイルの拡張子で判定する
            string ext = Path.GetExtension(ExistingFilePath).ToLower();

            VersionAttr GetVersion(string path)
            {
                if (ext == ".exe" || ext == ".dll")
                {
                    string fileVersion = FileVersionInfo.GetVersionInfo(path).FileVersion;
                    return string.IsNullOrEmpty(fileVersion) ? null : VersionAttr.Parse(fileVersion);
                }
                if (ext == ".xml" || ext == ".xsl")
                {
                    return DelFileListXml.GetVersionFromXml(path);
                }
                return null;
            }

            VersionAttr newVersion = GetVersion(NewFilePath);
            VersionAttr existingVersion = GetVersion(ExistingFilePath);
            if (newVersion == null || existingVersion == null)
            {
                return true;
            }
            return IsEqualNewer ? VersionAttr.IsNewerOrEqual(newVersion, existingVersion) : VersionAttr.IsNewer(newVersion, existingVersion);
        }
    }
}
