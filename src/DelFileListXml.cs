/*
 * Builds and runs a list of files and folders to delete under an install root, where each file can
 * be restricted by last-write time, extension and version. Read parses file and folder elements
 * into the static DelItemInfo list. Delete calls GetDeleteFiles, which expands each entry into
 * concrete paths and filters files through IsRemove, then deletes them while ignoring per-item
 * failures. GetVersionFromXml supplies the version of .xml and .xsl files from the
 * CopyFileCheckVer attribute on their first element.
 */
namespace StdbUpdateUsingCabs
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// 削除ファイルリスト情報
    /// </summary>
    public class DelItem
    {
        /// <summary>
        /// バージョン情報
        /// </summary>
        public VersionAttr Ver;

        /// <summary>
        /// フォルダ判別
        /// falseのときは、WildCard(*,?)が有効になる
        /// </summary>
        public bool IsFolder { get; set; }

        /// <summary>
        /// 対象情報(ファイル、フォルダ ともに使用可能)
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 作成日付
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// 拡張子
        /// </summary>
        public string Ext { get; set; }

        /// <summary>
        /// 引数付きコンストラクタ
        /// </summary>
        /// <param name="IsFolder_">フォルダ判別</param>
        /// <param name="Path_">対象情報</param>
        /// <param name="Date_">作成日付</param>
        /// <param name="Ver_">バージョン情報</param>
        /// <param name="Ext_">拡張子</param>
        public DelItem(bool IsFolder_, string Path_, string Date_, string Ver_, string Ext_)
        {
            // Without a date, Date keeps the DateTime default of year 1, which IsRemove treats as
            // no date check.
            try
            {
                // 削除ファイルの情報を格納する
                IsFolder = IsFolder_;
                Path = Path_;
                if (!String.IsNullOrEmpty(Date_))
                {
                    // DateTime.Parse uses the current culture, so the date text must match it.
                    Date = DateTime.Parse(Date_);
                }
                
                if (!String.IsNullOrEmpty(Ext_))
                {
                    Ext = Ext_;
                }
                
                if (!String.IsNullOrEmpty(Ver_))
                {
                    Ver = VersionAttr.Parse(Ver_);
                }
            }
            catch
            {
                // 不正の場合は、デフォルト値
                IsFolder = false;
                // Any parse failure blanks Path so the entry is skipped; fields set before the
                // failure keep their values.
                Path = "";
            }
        }
    }

    /// <summary>
    /// 削除ファイルリスト情報操作
    /// </summary>
    public class DelFileListXml
    {
        /// <summary>
        /// 削除ファイルリスト情報
        /// </summary>
        public static List<DelItem> DelItemInfo;

        /// <summary>
        /// 削除ファイルリストの読み込み
        /// </summary>
        /// <param name="XmlPath">Xmlのパス</param>
        /// <param name="InstallRootFolderPath">インストールフォルダ</param>
        public static void Read(string XmlPath, string InstallRootFolderPath)
        {
            // 既存リストをクリア
            if (DelItemInfo == null)
            {
                // 配列未作成のときは作成する
                DelItemInfo = new List<DelItem>();
            }
            else
            {
                // 配列は削除して空にする
                DelItemInfo.Clear();
            }
                
            // All errors are swallowed; entries read before the error stay in the list.
            try
            {
                // 指定されたファイルが存在しないか、インストールディレクトリが指定されていなければ何もしない
                if (File.Exists(XmlPath) && Directory.Exists(InstallRootFolderPath))
                {
                    // 削除ファイル指定Xmlファイルを開いて、バージョンチェックを含めて削除ファイルパスを作成する。
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreWhitespace = true;
                    settings.IgnoreComments = true;

                    using (XmlReader reader = XmlReader.Create(XmlPath, settings))
                    {
                        string FileName = "";
                        // Xmlの解析
                        while (reader.Read())
                        {
                            if ((reader.MoveToContent() == XmlNodeType.Element) && reader.HasAttributes)
                            {
                                // 内容によって、削除ファイル(フォルダ)のバージョンを確認して削除ファイルリストを作成する
                                if ((reader.LocalName == "file") || (reader.LocalName == "folder"))
                                {
                                    FileName = reader.GetAttribute("path");  // 属性取得
                                    if (!string.IsNullOrEmpty(FileName))
                                    {
                                        // * ? を含む場合もあるが作ってみる
                                        FileName = Path.Combine(InstallRootFolderPath, FileName);
                                        // Entries whose combined path resolves outside the install
                                        // root are dropped.
                                        if (IsInsideFolder(FileName, InstallRootFolderPath))
                                        {
                                            // The date attribute feeds the last-write check, ext
                                            // the extension check, and CopyFileCheckVer the
                                            // version check.
                                            DelItemInfo.Add(new DelItem((reader.LocalName == "folder"), FileName, reader.GetAttribute("date"), reader.GetAttribute("CopyFileCheckVer"), reader.GetAttribute("ext")));
                                        }
                                    }
                                }
                            }
                        }
                        reader.Close();
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// 指定パスがフォルダ配下にあるかを判別します
        /// </summary>
        /// <param name="TargetPath">対象パス</param>
        /// <param name="RootFolder">フォルダ</param>
        /// <returns>true:フォルダ配下</returns>
        private static bool IsInsideFolder(string TargetPath, string RootFolder)
        {
            try
            {
                // A trailing separator is appended so C:\App does not match C:\AppData; the root
                // itself is never inside.
                string root = Path.GetFullPath(RootFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(TargetPath);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 削除ファイルリストに記載されたファイルを削除する
        /// </summary>
        public static void Delete()
        {
            string FileName = "";
            bool bFolder = false;
            
            // 削除ファイルリストの作成
            foreach (KeyValuePair<string,bool> element in GetDeleteFiles())
            {
                // Key is the full path; Value says whether it is deleted as a folder.
                FileName = element.Key;
                bFolder = element.Value;

                try
                {
                    //バージョン管理対象ファイルのための処理
                    if (bFolder)
                    {
                        if (System.IO.Directory.Exists(FileName))
                        {
                            // Folders are removed recursively and permanently, showing only error
                            // dialogs.
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(FileName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                        }
                    }
                    else
                    {
                        if (File.Exists(FileName))
                        {
                            // The read-only flag is cleared first because File.Delete refuses
                            // read-only files.
                            FileAttributes attr = File.GetAttributes(FileName) & ~FileAttributes.ReadOnly;
                            File.SetAttributes(FileName, attr);

                            File.Delete(FileName);
                        }
                    }
                }
                catch {}
            }
        }

        /// <summary>
        /// 削除ファイルリストを作成する
        /// </summary>
        /// <returns>
        /// 削除ファイルリスト
        /// Key: ファイル(フォルダ)パス
        /// Value: フォルダ判別
        /// </returns>
        private static Dictionary<string,bool> GetDeleteFiles()
        {
            // Keys are unique, so a file named by several entries is deleted once.
            Dictionary<string, bool> Result = new Dictionary<string, bool>();
            if (DelItemInfo == null)
            {
                return Result;
            }


            foreach (DelItem element in DelItemInfo)
            {
                if (!string.IsNullOrEmpty(element.Path))
                {
                    if (File.Exists(element.Path))
                    {
                        // An existing file is kept only if it passes every condition of its entry.
                        if (IsRemove(element.Path, element) && Result.ContainsKey(element.Path) == false)
                        {
                            Result.Add(element.Path, element.IsFolder);
                        }
                    }
                    else if (System.IO.Directory.Exists(element.Path))
                    {
                        //フォルダすべて
                        if (element.IsFolder)
                        {
                            // An existing folder named by a folder entry is deleted whole without
                            // IsRemove, so date, ext and version attributes on folder entries have
                            // no effect.
                            if (Result.ContainsKey(element.Path) == false)
                            {
                                Result.Add(element.Path, element.IsFolder);
                            }
                        }
                        else
                        {
                            // An existing folder named by a file entry yields its top-level files,
                            // each filtered separately.
                            foreach (string file in System.IO.Directory.GetFiles(element.Path))
                            {
                                if (IsRemove(file, element))
                                {
                                    string target = Path.Combine(element.Path, file);
                                    if (Result.ContainsKey(target) == false)
                                    {
                                        Result.Add(target, element.IsFolder);
                                    }
                                }
                            }
                        }
                    }
                    else if (!element.IsFolder && System.IO.Directory.Exists(Path.GetDirectoryName(element.Path)))
                    {
                        // WildCard(*,?)を含むファイル指定は、一致するファイルすべて
                        foreach (string file in System.IO.Directory.GetFiles(Path.GetDirectoryName(element.Path), Path.GetFileName(element.Path)))
                        {
                            // The file name part is a search pattern in the parent folder, e.g.
                            // logs\*.txt, and each match is filtered separately.
                            if (IsRemove(file, element) && Result.ContainsKey(file) == false)
                            {
                                Result.Add(file, element.IsFolder);
                            }
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// 対象のファイルが削除対象かを判別します
        /// </summary>
        /// <param name="FileName">ファイル名</param>
        /// <param name="Di">削除ファイルリスト情報</param>
        /// <returns>true:対象ファイル</returns>
        private static bool IsRemove(string FileName, DelItem Di)
        {
            // FileName is a full path from GetFiles or the entry itself, and Path.Combine returns
            // a rooted second argument unchanged, so TargetFile is normally the file itself.
            string TargetFile = Path.Combine(Di.Path, FileName);
            // Lower-cased extension with its dot, e.g. ".DLL" becomes ".dll".
            string Ext = Path.GetExtension(TargetFile).ToLower();

            // Any parsed date has a year above 1, so only the DateTime default disables the check.
            bool IsDateCheck = (Di.Date.Year > 1);
            bool IsExtCheck = !String.IsNullOrEmpty(Di.Ext);
            bool IsVerCheck = (Di.Ver != null);

            bool DateRet = true;
            bool ExtRet = true;
            bool VerRet = true;

            if (IsDateCheck)
            {
                // The last-write time must equal the listed date exactly, down to the tick, in
                // local time.
                DateRet = (System.IO.File.GetLastWriteTime(TargetFile) == Di.Date);
            }

            if (IsExtCheck)
            {
                // The ext attribute needs its leading dot: ".log" matches, "log" never does.
                ExtRet = Di.Ext.ToLower() == Ext;
            }

            if (IsVerCheck)
            {
                if (Ext == ".exe" || Ext == ".dll")
                {
                    //実行ファイル系
                    FileVersionInfo targetInfo = FileVersionInfo.GetVersionInfo(TargetFile);
                    // The file version string from the executable's version resource is compared
                    // with the listed version.
                    VerRet = VersionAttr.IsEqual(Di.Ver, VersionAttr.Parse(targetInfo.FileVersion));
                }
                else if (Ext == ".xml" || Ext == ".xsl")
                {
                    VerRet = VersionAttr.IsEqual(Di.Ver, GetVersionFromXml(TargetFile));
                }
                else
                {
                    // With a version condition, files of any other extension are never removed,
                    // because ExtRet is forced false.
                    ExtRet = false;
                }
            }

            // Every active check must pass; an entry with no conditions accepts every file.
            return DateRet && ExtRet && VerRet;
        }

		/// <summary>
        /// GetVersionFromXml
        /// xmlファイルからバージョン情報を取得する
        /// </summary>
        /// <param name="path">xmlファイルのパス</param>
        /// <returns>バージョン情報(取得できない場合はnull)</returns>
        internal static VersionAttr GetVersionFromXml(string path)
        {
            // Only the first element is examined; a missing attribute, an unreadable file or a
            // parse error all give null.
            VersionAttr retVer = null;
            XmlReader reader = null;
			
            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    reader = XmlReader.Create(sr);
				
				    // xmlファイルから取得したバージョンを記憶
				    while(reader.Read())
					{    
				        if (reader.NodeType == XmlNodeType.Element)
				        {
					        // RewriteAllUpdateFilesXml writes this attribute on its root as 1.0.
					        string strVer = reader.GetAttribute("CopyFileCheckVer");
					        if(strVer == null)
					        {
					            break;
					        }
					        retVer = VersionAttr.Parse(strVer);
					        break;
					    }
				    }
                }
			}
			catch
			{
				// バージョンを取得できない場合はnullを返す
			}
			finally
			{
				if(reader != null)
				{
					reader.Close();
				}
			}
			
			return retVer;
		}
    }
}
