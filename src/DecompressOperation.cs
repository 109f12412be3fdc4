/*
 * Extracts a cabinet file into a fresh temporary folder and then copies the extracted files to
 * destinations described by the XML that sits beside the cab. Unpacking drives the sequence: it
 * reuses or creates the temp folder, unpacks, loads the XML through UpdateXmlInfo, and copies
 * through OutputDeCabFiles. It then removes the temp folder whether or not the earlier steps
 * succeeded. Extracted files are named by a Guid that OutputDeCabFiles matches against each
 * definition. Errors travel internally as UpdateException and reach the caller as a -1 return
 * after a message box.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using System.Reflection;

namespace StdbUpdateUsingCabs
{
    class DecompressOperation
    {
        public string cabPath { get; set; }
        public string xmlPath { get; set; }
        public string outputRootFolderPath { get; set; }
        /// <summary>
        /// Temporary extraction folder; an empty value means none exists yet. A later Unpacking
        /// call reuses it only while the folder still exists on disk.
        /// </summary>
        private string unpackFolder { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DecompressOperation()
        {
            this.unpackFolder = "";
        }

        /// <summary>
        /// Both paths are made absolute; if either is malformed the exception is swallowed and the
        /// properties after it stay unset.
        /// </summary>
        public DecompressOperation(string CabFilePath, string OutputFolderPath)
        {
            try
            {
                this.cabPath = Path.GetFullPath(CabFilePath);
                this.outputRootFolderPath = Path.GetFullPath(OutputFolderPath);
                this.unpackFolder = "";
            }
            catch { }
        }

        /// <summary>
        /// Cabファイルを解凍し、ファイルを出力先フォルダへ配置します
        /// </summary>
        /// <returns>
        /// 成功:0
        /// 失敗:-1
        /// </returns>
        public int Unpacking(int FeatureIndex=0)
        {
            int result = 0;

            // An empty value or a folder that has vanished leads to a new randomly named temp
            // folder.
            if (string.IsNullOrEmpty(this.unpackFolder) == true || Directory.Exists(this.unpackFolder) == false)
            {
                this.unpackFolder = CreateTempWorkFolder(); //テンポラリ展開フォルダの作成
            }
            try
            {
                unpackToTempFolder();               // Cabファイルを解凍
                // The output root passed to UpdateXmlInfo is the output folder plus the feature
                // index as a subfolder, e.g. index 2 under C:\Out gives C:\Out\2.
                UpdateXmlInfo update = new UpdateXmlInfo(Path.Combine(this.outputRootFolderPath, FeatureIndex.ToString()));
                // The definition XML must share the cab's base name (x.cab gives x.xml). This load
                // comes before OutputDeCabFiles, which reads the static UpdateXmlInfo.decabFiles
                // table.
                update.Load(Path.ChangeExtension(this.cabPath, ".xml"));
                OutputDeCabFiles(unpackFolder, FeatureIndex);       // 配置先フォルダへの出力

            }
            catch (Exception e)
            {
                // A failure in unpacking, loading or copying all end here, showing the method name
                // with the message.
                result = -1;
                MessageBox.Show(string.Format("{0} : {1}", MethodBase.GetCurrentMethod().Name, e.Message));
            }
            finally 
            {
                // Runs on success and on failure so extracted files do not pile up; if the delete
                // fails, the folder survives and the next call reuses it.
                removeUnpackedFiles(); // 展開ファイルの削除
                if (Directory.Exists(this.unpackFolder) == false)
                {
                    // The field is cleared once the folder is gone, so the next call creates a new
                    // one.
                    this.unpackFolder = "";
                }
            }
            return result;
        }

        /// <summary>
        /// Cabファイルを指定したフォルダに解凍します
        /// </summary>
        /// <returns>
        /// 成功:0
        /// </returns>
        int unpackToTempFolder()
        {
            int iResult = 0;
            try
            {
                // Any error while opening or extracting the cab is rethrown as UpdateException
                // naming the cab file, or a generic word when the cab file does not exist.
                CabInfo cab = new CabInfo(this.cabPath);
                cab.Unpack(unpackFolder);
            }
            catch
            {
                iResult = -1;
                string FileName = File.Exists(this.cabPath) ? Path.GetFileName(this.cabPath) : "Cabファイル";
                throw new UpdateException(string.Format("Tempフォルダに{0}を解凍できません。", FileName));
            }
            
            return iResult;
        }

        /// <summary>
        /// 展開ファイルの削除
        /// </summary>
        /// <returns>
        /// 成功:0
        /// 失敗:-1
        /// </returns>
        int removeUnpackedFiles()
        {
            int iResult = 0;
            try
            {
                // Only top-level files are deleted, each ignoring its own failure.
                // Directory.Delete then fails if anything remains, and that gives -1 without
                // throwing.
                foreach (string file in Directory.GetFiles(unpackFolder))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }

                Directory.Delete(unpackFolder);
            }
            catch
            {
                iResult = -1;
            }

            return iResult;
        }

        /// <summary>
        /// テンポラリフォルダ作成。
        /// フォルダ名はランダム 8.3形式。
        /// 拡張子は無し。
        /// テンポラリフォルダ直下に作成される。
        /// </summary>
        /// <returns>作成したフォルダが返ります</returns>
        string CreateTempWorkFolder()
        {
            // Loops until a newly created folder under the system temp path exists; if creation
            // throws, a message box is shown and an empty string is returned.
            string workPath = "";
            try
            {
                string TgtPath = "";
                do
                {
                    // Path.GetRandomFileName gives an 8.3-style name; a name that already exists
                    // just causes another try.
                    TgtPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    if (!Directory.Exists(TgtPath))
                    {
                        Directory.CreateDirectory(TgtPath);
                        if (Directory.Exists(TgtPath))
                        {
                            workPath = TgtPath;
                        }
                    }
                }while(string.IsNullOrEmpty(workPath));
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return workPath;
        }

        /// <summary>
        /// フォルダ内のファイルをXML定義の内容で出力する
        /// </summary>
        /// <param name="cabFileDir">展開されたcabフォルダ</param>
        /// <param name="featureIndex">FeatureIndex</param>
        public void OutputDeCabFiles(string cabFileDir, int featureIndex=0)
        {
            // A missing folder makes the method a silent no-op.
            if (!Directory.Exists(cabFileDir))
            {
                return;
            }

            try
            {
                string[] files = Directory.GetFiles(cabFileDir);
                string outPath = "";
                
                // Each extracted file is checked against every definition. The inner loop ends at
                // the first definition whose Guid equals the file name and that passes the feature
                // filter, whether the file is copied, kept or fails to copy.
                foreach (string file in files)
                {
                    foreach (FileDefinition element in UpdateXmlInfo.decabFiles.Values)
                    {
                        if (element.Guid == Path.GetFileName(file))
                        {
                            // Index 0 accepts every definition; otherwise the flags are 1-based,
                            // so index 2 checks FeatureIndexFlag[1], and a flag array shorter than
                            // the index excludes the file.
                            if ((featureIndex == 0 || 
                                  (element.FeatureIndexFlag.Count() > featureIndex - 1 &&
                                   element.FeatureIndexFlag[featureIndex - 1] == true)))
                            {
                                if (!System.IO.Directory.Exists(element.Dir))
                                {
                                    System.IO.Directory.CreateDirectory(element.Dir);
                                }

                                // Directory creation failures here are not caught locally; they
                                // reach the outer catch and abort the remaining files.
                                outPath = Path.Combine(element.Dir, element.Name);

                                //バージョンチェックしてコピー
                                if (File.Exists(outPath) && !UpdateFile.IsFileNewer(file, outPath, false))
                                {
                                    // Reached when the destination exists and
                                    // UpdateFile.IsFileNewer does not report the extracted file as
                                    // newer; the existing file is kept.
                                    break;
                                }
                                try
                                {
                                    // Overwrites the destination; a copy failure is ignored and
                                    // only that file is skipped.
                                    File.Copy(file, outPath, true);
                                    break;
                                }
                                catch
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors outside single copies, such as listing files or creating folders, are
                // logged and rethrown as UpdateException with the same message.
                StdbUpdateUsingCabs.ErrorLog.Output(string.Format("Cabファイルの解凍に失敗しました。({0})", System.Reflection.MethodBase.GetCurrentMethod().Name), e.Message);

                throw new UpdateException(e.Message);
            }
        }
    }
}
