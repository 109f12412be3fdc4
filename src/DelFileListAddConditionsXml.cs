/*
 * Builds and runs a list of files and folders to delete under an install root, where each entry
 * can name a product Id and a version condition. Read parses file and folder elements into the
 * static DelItemInfo list and remembers the install root. Delete then has GetDeleteFiles expand
 * the entries into concrete paths. IsRemove keeps only entries whose product, looked up in
 * Data\inst_package.xml under the root, has print or presen installed and whose version condition
 * holds. Read must precede Delete because both rely on that shared static state.
 */
namespace StdbUpdateUsingCabs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// 不正なバージョン番号の例外
    /// </summary>
    public class InvalidVersionNumberException : Exception
    {
        /// <summary>
        /// Carries no message; the offending version text has already been shown in a message box
        /// when it is thrown.
        /// </summary>
        public InvalidVersionNumberException()
        {
        }
    }

    /// <summary>
    /// 削除ファイルリスト(条件付)情報
    /// </summary>
    public class DelItemAddConditions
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
        /// 対象の製品ID
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// 引数付きコンストラクタ
        /// </summary>
        /// <param name="IsFolder_">フォルダ判別</param>
        /// <param name="Path_">対象情報</param>
        /// <param name="Ver_">バージョン情報</param>
        /// <param name="ProductId_">対象となるFeatureの判定を行うための製品ID</param>
        public DelItemAddConditions(bool IsFolder_, string Path_, string Ver_, string ProductId_)
        {
            // IsFolder and Path are always stored; Ver and ProductId stay null when their text is
            // empty.
            try
            {
                // 削除ファイルの情報を格納する
                IsFolder = IsFolder_;
                Path = Path_;

                if (!String.IsNullOrEmpty(Ver_))
                {
                    Ver_ = Ver_.Replace(',', '.');

                    // More than four parts, e.g. "1.2.3.4.5", is rejected; fewer parts are left to
                    // VersionAttr.Parse.
                    if (Ver_.Split('.').Count() > 4)
                    {
                        MessageBox.Show(String.Format("バージョン番号が不正です。\nDelItemAddConditions({0}, \"{1}\", \"{2}\", \"{3}\")", IsFolder_, Path_, Ver_, ProductId_));
                        throw new InvalidVersionNumberException();
                    }

                    Ver = VersionAttr.Parse(Ver_);
                }

                if (!String.IsNullOrEmpty(ProductId_))
                {
                    ProductId = ProductId_;
                }
            }
            catch (InvalidVersionNumberException e)
            {
                // A bad part count propagates to Read's caller instead of being turned into
                // default values.
                throw e;
            }
            catch
            {
                // 不正の場合は、デフォルト値
                IsFolder = false;
                // Any other failure, such as VersionAttr.Parse throwing, blanks Path so
                // GetDeleteFiles skips the entry. ProductId stays unset because it is assigned
                // after Ver.
                Path = "";
            }
        }
    }

    /// <summary>
    /// 削除ファイルリスト情報(条件付)操作
    /// </summary>
    public class DelFileListAddConditionsXml
    {
        /// <summary>
        /// 削除ファイルリスト(条件付)情報
        /// </summary>
        public static List<DelItemAddConditions> DelItemInfo;
        /// <summary>
        /// Install root saved by Read; GetDeleteFiles uses it to locate Data\inst_package.xml.
        /// </summary>
        public static string InstallRootFolderPath;

        /// <summary>
        /// 削除ファイルリストの読み込み
        /// </summary>
        /// <param name="XmlPath">Xmlのパス</param>
        /// <param name="InstallRootFolderPath">インストールフォルダ</param>
        public static void Read(string XmlPath, string InstallRootFolderPath)
        {
            // The root is stored even when the XML or folder is missing, so a later Delete always
            // uses the latest root.
            DelFileListAddConditionsXml.InstallRootFolderPath = InstallRootFolderPath;
            // 既存リストをクリア
            if (DelItemInfo == null)
            {
                // 配列未作成のときは作成する
                DelItemInfo = new List<DelItemAddConditions>();
            }
            else
            {
                // 配列は削除して空にする
                DelItemInfo.Clear();
            }

            // An invalid version count aborts the read; any other error is swallowed. Either way,
            // entries parsed so far stay in DelItemInfo.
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
                        // Xmlの解析
                        while (reader.Read())
                        {
                            if ((reader.MoveToContent() == XmlNodeType.Element) && reader.HasAttributes)
                            {
                                // 内容によって、削除ファイル(フォルダ)のバージョンを確認して削除ファイルリストを作成する
                                if ((reader.LocalName == "file") || (reader.LocalName == "folder"))
                                {
                                    // The path is relative to the install root and may hold * or ?
                                    // in its file name part.
                                    string s = reader.GetAttribute("path");  // 属性取得
                                    if (!string.IsNullOrEmpty(s))
                                    {
                                        // * ? を含む場合もあるが作ってみる
                                        s = Path.Combine(InstallRootFolderPath, s);
                                        // Entries that resolve outside the root are dropped, e.g.
                                        // "..\x.dll" or an absolute path elsewhere, since
                                        // Path.Combine returns a rooted second argument unchanged.
                                        if (IsInsideFolder(s, InstallRootFolderPath))
                                        {
                                            // The product Id comes from the Id attribute and the
                                            // condition from the version attribute; an element
                                            // named folder sets IsFolder.
                                            DelItemInfo.Add(new DelItemAddConditions((reader.LocalName == "folder"), s, reader.GetAttribute("version"), reader.GetAttribute("Id")));
                                        }
                                    }
                                }
                            }
                        }

                        reader.Close();
                    }
                }
            } 
            catch (InvalidVersionNumberException e)
            {
                throw e;
            }
            catch { }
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
                // A trailing separator is appended so C:\App does not match C:\AppData. The root
                // itself never counts as inside: "C:\App" does not start with "C:\App\".
                string root = Path.GetFullPath(RootFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(TargetPath);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // A path that GetFullPath cannot resolve counts as outside the root.
                return false;
            }
        }

        /// <summary>
        /// 削除ファイルリストに記載されたファイルを削除する
        /// </summary>
        public static void Delete()
        {
            string Path = "";
            bool bFolder = false;
            
            // 削除ファイルリストの作成
            foreach (KeyValuePair<string,bool> element in GetDeleteFiles())
            {
                // Key is the full path; Value says whether it is deleted as a folder.
                Path = element.Key;
                bFolder = element.Value;

                // Each item is tried separately and failures are ignored, so one locked file does
                // not stop the rest.
                try
                {
                    //バージョン管理対象ファイルのための処理
                    if (bFolder)
                    {
                        if (System.IO.Directory.Exists(Path))
                        {
                            // Folders are removed recursively and permanently, not to the recycle
                            // bin, showing only error dialogs.
                            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(Path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);
                        }
                    }
                    else
                    {
                        if (File.Exists(Path))
                        {
                            // The read-only flag is cleared first because File.Delete refuses
                            // read-only files.
                            FileAttributes attr = File.GetAttributes(Path) & ~FileAttributes.ReadOnly;
                            File.SetAttributes(Path, attr);

                            File.Delete(Path);
                        }
                    }
                }
                catch { }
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
            // Keys are unique paths, so an item named by several entries is deleted once; the
            // first entry's folder flag wins.
            Dictionary<string, bool> Result = new Dictionary<string, bool>();
            if (DelItemInfo == null)
            {
                return Result;
            }

            // Without inst_package.xml the list stays empty, IsRemove returns false for every
            // entry, and nothing is deleted.
            InstPackageList pacList = new InstPackageList();
            string instPackageListPath = string.Format(@"{0}\Data\inst_package.xml", InstallRootFolderPath);
            if (File.Exists(instPackageListPath))
            {
                pacList.Load(instPackageListPath);
            }

            foreach (DelItemAddConditions element in DelItemInfo)
            {
                if (!string.IsNullOrEmpty(element.Path))
                {
                    // An existing file is taken as named, whatever IsFolder says.
                    if (File.Exists(element.Path))
                    {
                        if (IsRemove(element, pacList) && Result.ContainsKey(element.Path) == false)
                        {
                            Result.Add(element.Path, element.IsFolder);
                        }
                    }
                    else if (System.IO.Directory.Exists(element.Path))
                    {
                        //フォルダすべて
                        if (element.IsFolder)
                        {
                            // An existing folder named by a folder entry is deleted as a whole
                            // when the product condition holds.
                            if (IsRemove(element, pacList) && Result.ContainsKey(element.Path) == false)
                            {
                                Result.Add(element.Path, element.IsFolder);
                            }
                        }
                        else
                        {
                            // An existing folder named by a file entry yields only its top-level
                            // files, not subfolders, each deleted as a file.
                            if (IsRemove(element, pacList))
                            {
                                foreach (string item in System.IO.Directory.GetFiles(element.Path))
                                {
                                    // Directory.GetFiles already prefixes element.Path, so when
                                    // that path is rooted, Combine yields item unchanged.
                                    string target = Path.Combine(element.Path, item);
                                    if (Result.ContainsKey(target) == false)
                                    {
                                        Result.Add(target, element.IsFolder);
                                    }
                                }
                            }
                        }
                    }
                    else if (!element.IsFolder && System.IO.Directory.Exists(Path.GetDirectoryName(element.Path)) && IsRemove(element, pacList))
                    {
                        // WildCard(*,?)を含むファイル指定は、一致するファイルすべて
                        foreach (string item in System.IO.Directory.GetFiles(Path.GetDirectoryName(element.Path), Path.GetFileName(element.Path)))
                        {
                            // Reached when the path names neither an existing file nor folder. The
                            // file name part is used as a search pattern in its parent, e.g.
                            // bin\*.tmp matches every .tmp there; the product condition is checked
                            // once for the whole pattern.
                            if (Result.ContainsKey(item) == false)
                            {
                                Result.Add(item, element.IsFolder);
                            }
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// AddInstFeature stores keys in lower case, so callers must pass lower-case names such as
        /// "print".
        /// </summary>
        private static bool IsFeatureInstalled(InstPackage instPackage, string featureName)
        {
            InstFeature instFeature;
            return instPackage.InstFeatures.TryGetValue(featureName, out instFeature) && instFeature.Installed;
        }

        /// <summary>
        /// 対象のファイルが削除対象かを判別します
        /// </summary>
        /// <param name="Di">削除ファイルリスト情報</param>
        /// <param name="packageList">インストール製品リスト</param>
        /// <returns>true:対象ファイル</returns>
        private static bool IsRemove(DelItemAddConditions Di, InstPackageList packageList)
        {
            bool bRemove = false;
            InstPackage pac;
            // An entry without ProductId, or whose Id is not in the package list, is never
            // removed.
            if (!string.IsNullOrEmpty(Di.ProductId) && packageList.Packages.TryGetValue(Di.ProductId, out pac))
            {
                bool IsVersionNullOrZero(VersionAttr ver)
                {
                    return ver == null || (ver.Major == 0 && ver.Minor == 0 && ver.Build == 0 && ver.Private == 0);
                }

                // At least one of the print and presen features must be installed; otherwise the
                // entry is kept.
                if(IsFeatureInstalled(pac, "print") || IsFeatureInstalled(pac, "presen"))
                {
                    if(Di.Ver == null)
                    {
                        // 製品がインストールされており(Feature存在チェック)、アップデートファイルデータ内に書かれた製品に対するバージョン指定がない場合は必ず削除対象となる
                        bRemove = true;
                    }
                    else
                    {
                        VersionAttr latestVersion = VersionAttr.Parse("1.0.0.0"); // Null値に対する比較結果は全て不正とするために製品バージョンよりも低い値をセット;
                        if(!IsVersionNullOrZero(pac.PrintUpdateVersion) && !IsVersionNullOrZero(pac.PresenUpdateVersion))
                        {
                            // PrintUpdateVersion is chosen when Util.IsVersionNewer reports it
                            // newer than PresenUpdateVersion; otherwise PresenUpdateVersion is
                            // used.
                            latestVersion = Util.IsVersionNewer(pac.PrintUpdateVersion, pac.PresenUpdateVersion) ? pac.PrintUpdateVersion : pac.PresenUpdateVersion;
                        }
                        else if(!IsVersionNullOrZero(pac.PrintUpdateVersion))
                        {
                            latestVersion = pac.PrintUpdateVersion;
                        }
                        else if(!IsVersionNullOrZero(pac.PresenUpdateVersion))
                        {
                            latestVersion = pac.PresenUpdateVersion;
                        }

                        // Removal is decided by Util.IsVersionNewer(Di.Ver, latestVersion)
                        // returning false against the version chosen above.
                        if(!Util.IsVersionNewer(Di.Ver, latestVersion))
                        {
                            //指定されたファイル(フォルダ)のバージョンが製品のバージョンと同じまたは新しい場合、削除対象となる
                            bRemove = true;
                        }
                    }
                }
            }
            return bRemove;
        }

        /// <summary>
        /// GetVersionFromXml
        /// xmlファイルからバージョン情報を取得する
        /// </summary>
        /// <param name="path">xmlファイルのパス</param>
        /// <returns>バージョン情報(取得できない場合はnull)</returns>
        private static VersionAttr GetVersionFromXml(string path)
        {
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

        /// <summary>
        /// フォルダ間の相対パスを取得する
        /// </summary>
        /// <param name="StartPath">起点</param>
        /// <param name="TargetPath">対象</param>
        /// <returns>相対パス(取得できない場合は空文字)</returns>
        private static string GetSubPath(string StartPath, string TargetPath)
        {
            string RetPath = String.Empty;

            try
            {
                Uri StartUri = new Uri(string.Format(@"{0}\", StartPath.TrimEnd('\\')));
                Uri TgtUri = new Uri(string.Format(@"{0}\", TargetPath.TrimEnd('\\')));

                //相対パスを取得
                RetPath = StartUri.MakeRelativeUri(TgtUri).ToString().Replace(@"/", @"\");
                RetPath = RetPath.TrimEnd('\\');
            }
            catch
            {
                // 取得できない場合は何もしない
            }
            return RetPath;
        }
    }
}
