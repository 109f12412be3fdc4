/*
 * Keeps a de-duplicated list of relative file paths in an XML file whose updatefiles root holds
 * one updatefile element per path. ReadAddUpdateFilesXml loads the paths and
 * RewriteAllUpdateFilesXml writes a whole list back out. Merge chains the two to fold one file's
 * entries into another's, and it writes the target only when the target gains entries.
 */
namespace StdbUpdateUsingCabs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// 差分用AllUpdateFiles.xml操作クラス
    /// </summary>
    public class AllUpdateFilesXml
    {
        /// <summary>
        /// XMLからリストにコピー時バージョンチェックを行うファイル情報を読み込みます
        /// </summary>
        /// <param name="xmlPath"> 読み込むXMLファイルのパス </param>
        /// <returns>
        /// 読み込んだファイルの相対パスのリスト
        /// </returns>
        public static List<string> ReadAddUpdateFilesXml(string xmlPath)
        {
            // Order follows first appearance in the file, and empty or repeated path attributes
            // are dropped.
            List<string> AddFiles = new List<string>();

            // Read and parse errors are swallowed, so the caller gets the entries read before the
            // error, or an empty list when the file is absent.
            try
            {
                if (File.Exists(xmlPath))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.IgnoreWhitespace = true;
                    settings.IgnoreComments = true;

                    using (XmlReader reader = XmlReader.Create(xmlPath, settings))
                    {
                        string FileName = string.Empty;
                        while (reader.Read())
                        {
                            // MoveToContent skips to the next content node; only elements with at
                            // least one attribute are examined.
                            if ((reader.MoveToContent() == XmlNodeType.Element) && reader.HasAttributes)
                            {
                                if (reader.LocalName == "updatefile")
                                {
                                    FileName = reader.GetAttribute("path");
                                    if (!string.IsNullOrEmpty(FileName) && !AddFiles.Contains(FileName))
                                    {
                                        AddFiles.Add(FileName);
                                    }
                                }
                            }
                        }

                        reader.Close();
                    }
                }
            }
            catch
            { 
            }

            return AddFiles;
        }

        /// <summary>
        /// 指定したリストをxmlファイルに書き込みます
        /// </summary>
        /// <param name="XmlPath"> 書き込むXMLファイルのパス </param>
        /// <param name="AddFilesList"> 書込み対象ファイルのパスの入ったリスト</param>
        public static void RewriteAllUpdateFilesXml(string XmlPath, List<string> AddFilesList)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "  ";
            
            // XmlWriter.Create replaces any existing file, so the list given here becomes the
            // file's entire content.
            using (XmlWriter xw = XmlWriter.Create(XmlPath, settings))
            {
                xw.WriteStartElement("updatefiles");
                // The root always gets CopyFileCheckVer 1.0, whatever the previous file carried.
                xw.WriteAttributeString("CopyFileCheckVer", "1.0");
                
                foreach (string element in AddFilesList)
                {
                    xw.WriteStartElement("updatefile");

                    // WriteValue escapes the path as attribute text, so characters such as & or
                    // quotes are stored safely.
                    xw.WriteStartAttribute("path");
                    xw.WriteValue(element);
                    xw.WriteEndAttribute();

                    xw.WriteEndElement();
                }

                xw.WriteEndElement();
                xw.Flush();
            }
        }

        /// <summary>
        /// XMLファイルをマージする
        /// </summary>
        /// <param name="FromXmlPath">マージ元XMLファイルパス</param>
        /// <param name="ToXmlPath">マージ先XMLファイルパス</param>
        /// <param name="bDeleteFrom">true:マージ元XMLをマージ先XMLに記載する</param>
        public static void Merge(string FromXmlPath, string ToXmlPath, bool bDeleteFrom = true)
        {
            List<string> FromValues = AllUpdateFilesXml.ReadAddUpdateFilesXml(FromXmlPath);
            List<string> ToValues = AllUpdateFilesXml.ReadAddUpdateFilesXml(ToXmlPath);
            // The count before merging is what tells the method at the end whether anything new
            // was added.
            int PrevCount = ToValues.Count;

            // When the source yields nothing, because it is missing, empty or unreadable, the
            // target is left untouched even if bDeleteFrom is true.
            if (FromValues.Count > 0)
            {
                foreach (string val in FromValues)
                {
                    if (!ToValues.Contains(val))
                    {
                        ToValues.Add(val);
                    }
                }

                if (bDeleteFrom)
                {
                    // With bDeleteFrom the source XML's own path, exactly as passed, is recorded
                    // as an entry in the target.
                    if (!ToValues.Contains(FromXmlPath))
                    {
                        ToValues.Add(FromXmlPath);
                    }
                }

                // Example: the target has 3 paths and the source adds 2 unseen ones, so 5 > 3 and
                // the file is rewritten; if every source path is already present, the count stays
                // 3 and nothing is written.
                if (ToValues.Count > PrevCount)
                {
                    AllUpdateFilesXml.RewriteAllUpdateFilesXml(ToXmlPath, ToValues);
                }
            }
        }
    }
}
