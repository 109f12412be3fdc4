/*
 * Updates and reads the package elements of an installer package XML file by working on a
 * temporary copy. AddUpdateVersion copies the file to the temporary path, has
 * WriteUpdateVersionInfo add or raise the print and presen update-version attributes on matching
 * package elements, then copies the result back and deletes the copy. GetItemsInfo uses the same
 * temporary path to collect each package Id and MasterName. Both public methods share the two
 * paths set in the constructor, and failures are logged or swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace StdbUpdateUsingCabs
{
    /// <summary>
    /// InstPackageXmlクラス：InstPackage.xmlを操作するクラス
    /// </summary>
    public class InstPackageXml
    {
        /// <summary>
        /// 操作対象のInstPackage.xmlパス
        /// </summary>
        private string instPackageXmlPath { get; set; }

        /// <summary>
        /// 操作用テンポラリInstPackage.xmlパス
        /// </summary>
        private string tempXmlPath { get; set; }

        /// <summary>
        /// InstPackage操作用クラスを初期化する。
        /// </summary>
        /// <param name="InstPackageXmlPath_">InstPackage.xmlパス</param>
        public InstPackageXml(string InstPackageXmlPath_,string TempXmlPath_ = null)
        {
            this.instPackageXmlPath = InstPackageXmlPath_;
            this.tempXmlPath = TempXmlPath_;
            // The default temporary path is the source file name inside
            // Program.TempWorkGuidFolderPath; if the source path is null or empty, the temporary
            // path stays null unless one was passed in.
            if(this.tempXmlPath == null && !string.IsNullOrEmpty(this.instPackageXmlPath)){
                this.tempXmlPath = Path.Combine(Program.TempWorkGuidFolderPath, Path.GetFileName(instPackageXmlPath));
            }
        }

        /// <summary>
        /// InstPackage.xmlへVerを書き込む処理
        /// </summary>
        /// <param name="IdToUpdateFeaturesDict"></param>
        public void AddUpdateVersion(Dictionary<int, UpdateVersion> IdToUpdateFeaturesDict)
        {
            // Without both paths nothing is copied; the error is logged and the file is left
            // untouched.
            if(string.IsNullOrEmpty(this.instPackageXmlPath) || string.IsNullOrEmpty(this.tempXmlPath)){
                ErrorLog.Output("引数ミス","instPackageXmlPathまたはtempXmlPath");
                return;
            }
            // The original is overwritten only after WriteUpdateVersionInfo has saved the copy, so
            // an exception from copying, loading or parsing leaves the original as it was and is
            // only logged.
            try
            {
                // 一度テンポラリファイルにコピー
                System.IO.File.Copy(instPackageXmlPath, tempXmlPath, true);
                // XMLのUpdateVerを書き込み
                WriteUpdateVersionInfo(tempXmlPath, IdToUpdateFeaturesDict);
                // 完成したものを、元のファイルに上書きコピー
                System.IO.File.Copy(tempXmlPath, instPackageXmlPath, true);
                // テンポラリファイルを削除
                System.IO.File.Delete(tempXmlPath);

            }
            catch (Exception e)
            {
                ErrorLog.Output(string.Format("バージョンの書き込みに失敗しました。({0})", instPackageXmlPath), e.Message);
            }

        }

        /// <summary>
        /// InstPackage.xml上に Updateバージョン情報を書き込む
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <param name="IdToUpdateFeaturesDict"></param>
        private void WriteUpdateVersionInfo(string XmlPath, Dictionary<int, UpdateVersion> IdToUpdateFeaturesDict)
        {
            int Id;
            UpdateVersion updateFeatures;

            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver keeps the loader from fetching external resources such as DTDs, and
            // preserved whitespace keeps the file's layout when it is saved back.
            xmlDocument.XmlResolver = null;
            xmlDocument.PreserveWhitespace = true;
            xmlDocument.Load(XmlPath);

            // Matches package elements at any depth, not only direct children of the root.
            XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//package");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                Id = -1;
                // Only packages whose Id attribute parses as an int and is a key of the dictionary
                // are changed; others are saved unchanged.
                if (xmlNode.Attributes["Id"] != null && int.TryParse(xmlNode.Attributes["Id"].Value, out Id) &&
                    IdToUpdateFeaturesDict.TryGetValue(Id, out updateFeatures))
                {
                    // A missing attribute is added only when the matching print flag is "true" in
                    // any case; an existing one is rewritten only when the dictionary value is
                    // newer, so a stored version is never lowered here.
                    if (xmlNode.Attributes["PrintUpdateVersion"] == null)
                    {
                        if (xmlNode.Attributes["print"] != null && xmlNode.Attributes["print"].Value.ToLower() == "true")
                        {
                            XmlAttribute addAttribute = xmlDocument.CreateAttribute("PrintUpdateVersion");
                            addAttribute.Value = updateFeatures.printUpdateVer.ToString();
                            // The new attribute is placed right after asoldprint.
                            xmlNode.Attributes.InsertAfter(addAttribute, xmlNode.Attributes["asoldprint"]);
                        }
                    }
                    else if (VersionAttr.IsNewer(updateFeatures.printUpdateVer, VersionAttr.Parse(xmlNode.Attributes["PrintUpdateVersion"].Value)))
                    {
                        xmlNode.Attributes["PrintUpdateVersion"].Value = updateFeatures.printUpdateVer.ToString();
                    }

                    if (xmlNode.Attributes["PresenUpdateVersion"] == null)
                    {
                        if (xmlNode.Attributes["presen"] != null && xmlNode.Attributes["presen"].Value.ToLower() == "true")
                        {
                            XmlAttribute addAttribute = xmlDocument.CreateAttribute("PresenUpdateVersion");
                            addAttribute.Value = updateFeatures.presenUpdateVer.ToString();
                            // Also inserted right after asoldprint, so when both attributes are
                            // added in one pass the order becomes asoldprint, PresenUpdateVersion,
                            // PrintUpdateVersion.
                            xmlNode.Attributes.InsertAfter(addAttribute, xmlNode.Attributes["asoldprint"]);
                        }

                    }
                    else if (VersionAttr.IsNewer(updateFeatures.presenUpdateVer, VersionAttr.Parse(xmlNode.Attributes["PresenUpdateVersion"].Value)))
                    {
                        xmlNode.Attributes["PresenUpdateVersion"].Value = updateFeatures.presenUpdateVer.ToString();
                    }
                }
            }
            // Saves over the temporary copy passed in as XmlPath; AddUpdateVersion copies it back
            // to the original.
            xmlDocument.Save(XmlPath);
        }

        /// <summary>
        /// InstPackage.xml上に記載されている、プロダクトIDとMasterNameを配列化する。
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, string> GetItemsInfo()
        {
            // Any exception is swallowed, so a missing file, a null path or malformed XML yields
            // an empty dictionary.
            Dictionary<int, string> ret = new Dictionary<int, string>();
            // テンポラリにコピー　なければ無視
            try
            {

                System.IO.File.Copy(instPackageXmlPath, tempXmlPath, true);
                XmlDocument xmlDocument = new XmlDocument() { PreserveWhitespace = true, XmlResolver = null };
                xmlDocument.Load(tempXmlPath);
                XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//package");

                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    int Id = -1;
                    // A package qualifies only with a numeric Id, print or presen equal to "true"
                    // ignoring case, and a MasterName attribute.
                    if (xmlNode.Attributes["Id"] != null && int.TryParse(xmlNode.Attributes["Id"].Value, out Id) &&
                        ((xmlNode.Attributes["print"] != null && xmlNode.Attributes["print"].Value.ToLower() == "true") ||
                        (xmlNode.Attributes["presen"] != null && xmlNode.Attributes["presen"].Value.ToLower() == "true")) &&
                        (xmlNode.Attributes["MasterName"] != null) &&
                        !ret.Keys.Contains(Id))
                    {
                        ret.Add(Id, xmlNode.Attributes["MasterName"].Value);
                    }
                }

                System.IO.File.Delete(tempXmlPath);
            }
            catch { }
            return ret;
        }

    }
}
