/*
 * Reads font elements from an XML file into a dictionary from title to font file name, ignoring
 * comments and whitespace.
 */
namespace StdbUpdateUsingCabs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// フォント情報Xmlファイル
    /// </summary>
    public class FontListXml
    {
        /// <summary>
        /// フォントXMLファイルからタイトルとファイル名のリストを取得する
        /// </summary>
        /// <param name="XmlPath">XMLファイルのパス</param>
        /// <returns>タイトルとファイル名のペア</returns>
        public static Dictionary<string, string> GetTitleAndFontFilesFromXml(string XmlPath)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            // A missing file yields an empty dictionary.
            if (!File.Exists(XmlPath))
            {
                return ret;
            }

            // Parse errors are swallowed, and fonts read before the error are returned.
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                using (XmlReader reader = XmlReader.Create(XmlPath, settings))
                {
                    while (reader.Read())
                    {
                        if ((reader.MoveToContent() == XmlNodeType.Element) && reader.HasAttributes)
                        {
                            // <font>から属性を取得しリストに登録する
                            if (reader.LocalName == "font")
                            {
                                string title = reader.GetAttribute("title");
                                string file = reader.GetAttribute("file");
                                // Elements missing either attribute are skipped, and for a
                                // repeated title the first file wins.
                                if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(file) && !ret.ContainsKey(title))
                                {
                                    ret.Add(title, file);
                                }
                            }
                        }
                    }

                    reader.Close();
                }
            }
            catch
            {
            }
            return ret;
        }
    }
}
