/*
 * Loads the update settings XML into static, process-wide state and checks it before an update
 * runs. Read streams the file once, recording the update type, the license flag, five subject
 * flags, feature entries and the names of files that must be present. IsValid then checks the type
 * and subject combination and that features and files were given, while IsExistAllFilesInFolder
 * checks the listed names on disk. Both checks show a warning message box and return false rather
 * than throwing. Because all state is static, Read has to run first, and lists filled by an
 * earlier Read are kept and added to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace StdbUpdateUsingCabs
{
    /// <summary>
    /// One feature entry taken from the index, attributename and installjudgefile attributes of a
    /// feature element; the two strings are null when their attribute is absent.
    /// </summary>
    public class Feature
    {
        public int index { get; set; }
        public string attributeName { get; set; }
        public string installJudgeFilePath { get; set; }

        public Feature(int Index_, string attributeName_, string Path_)
        {
            index = Index_;
            attributeName = attributeName_;
            installJudgeFilePath = Path_;
        }
    }

    public static class UpdateSettingsXmlInfo
    {
        /// <summary>
        /// Appended to by Read and not cleared here, so an entry whose index fails to parse is
        /// simply missing; IsValid requires at least one entry.
        /// </summary>
        public static List<Feature> Features = new List<Feature>();
        public static List<string> IncludeFilesNameList = new List<string>();
        public static string UpdateSettingXmlPath { get; set; }
        /// <summary>
        /// True for type system, false for type data, null for any other non-empty type or when no
        /// update element has set it; IsValid rejects null.
        /// </summary>
        public static Nullable<bool> IsSystem { get; set; }
        public static bool IsShowLicense { get; set; }
        /// <summary>
        /// Five fixed keys; a subject element with attributes overwrites all five, and
        /// GetUpdateSubjectsCount counts the true values.
        /// </summary>
        public static Dictionary<String, Boolean> Subjects = new Dictionary<string, bool>()
        {
            {"math",false},
            {"science",false},
            {"english",false},
            {"japanese",false},
            {"civics",false}
        };

        public static void Read(string XmlPath)
        {
            string typeValue = "";
            UpdateSettingXmlPath = XmlPath;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            // Reset on every Read, so it stays false unless this file's update element sets it;
            // the other static values are not reset.
            IsShowLicense = false;
            using (XmlReader xtr = XmlReader.Create(UpdateSettingXmlPath, settings))
            {
                bool FlagInIncludeFile = false;
                string fileName = string.Empty;
                while (xtr.Read())
                {
                    // MoveToContent skips non-content nodes such as the XML declaration, so the
                    // switch works on elements and end tags.
                    switch (xtr.MoveToContent())
                    {
                        case XmlNodeType.Element:
                            switch (xtr.LocalName)
                            {
                                case "update":
                                    if (xtr.HasAttributes)
                                    {
                                        typeValue = xtr.GetAttribute("type");
                                        if (!String.IsNullOrEmpty(typeValue))
                                        {
                                            // The type is compared after lowercasing, so System
                                            // also means system; data gives false, any other value
                                            // gives null, and an empty or absent type leaves
                                            // IsSystem unchanged.
                                            if (typeValue.ToLower() == "system")
                                            {
                                                IsSystem = true;
                                            }
                                            else
                                            {
                                                IsSystem = typeValue.ToLower() == "data" ? false : default(bool?);
                                            }
                                        }
                                        // Only the exact strings 1 and true enable the license;
                                        // True or yes give false, as does a missing attribute, for
                                        // which GetAttribute returns null.
                                        IsShowLicense = xtr.GetAttribute("showlicense") == "1" || xtr.GetAttribute("showlicense") == "true";
                                    }
                                    break;
                                case "subject":
                                    if (xtr.HasAttributes)
                                    {
                                        try
                                        {
                                            // Each subject is judged alone by the same 1 or true
                                            // rule and a missing attribute counts as false, so
                                            // <subject math="1" english="true"/> leaves two
                                            // subjects true and the other three false.
                                            Subjects["math"] = xtr.GetAttribute("math") == "1" || xtr.GetAttribute("math") == "true";
                                            Subjects["science"] = xtr.GetAttribute("science") == "1" || xtr.GetAttribute("science") == "true";
                                            Subjects["english"] = xtr.GetAttribute("english") == "1" || xtr.GetAttribute("english") == "true";
                                            Subjects["japanese"] = xtr.GetAttribute("japanese") == "1" || xtr.GetAttribute("japanese") == "true";
                                            Subjects["civics"] = xtr.GetAttribute("civics") == "1" || xtr.GetAttribute("civics") == "true";
                                        }
                                        catch { }
                                    }
                                    break;
                                case "feature":
                                    if (xtr.HasAttributes)
                                    {
                                        try
                                        {
                                            // Int32.Parse throws when index is missing or not a
                                            // number, and the empty catch drops that feature
                                            // without any message.
                                            Features.Add(
                                                new Feature(
                                                    Int32.Parse(xtr.GetAttribute("index"))
                                                    , xtr.GetAttribute("attributename")
                                                    , xtr.GetAttribute("installjudgefile")
                                                )
                                            );
                                        }
                                        catch { }
                                    }
                                    break;
                                case "includefile":
                                    // Only an includefile element with content opens the region in
                                    // which file elements are collected; file elements outside it
                                    // are ignored.
                                    FlagInIncludeFile = !xtr.IsEmptyElement;
                                    break;
                                case "file":
                                    if (FlagInIncludeFile && xtr.HasAttributes)
                                    {
                                        fileName = xtr.GetAttribute("name");
                                        // Duplicate names are stored once, so
                                        // IsExistAllFilesInFolder checks each name a single time.
                                        if (!IncludeFilesNameList.Contains(fileName))
                                        {
                                            IncludeFilesNameList.Add(fileName);
                                        }
                                    }
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // A self-closing <includefile/> produces no EndElement, so the flag
                            // is not set for it above.
                            if (xtr.LocalName == "includefile")
                            {
                                FlagInIncludeFile = false;
                            }
                            break;
                    }
                }
                xtr.Close();
            }
        }

        /// <summary>
        /// 与えられたフォルダ内に含まれる必要ファイルが存在することを確認
        /// </summary>
        /// <param name="FolderPath">フォルダパス</param>
        /// <param name="FilesNameList">必要ファイル名のリスト</param>
        /// <returns>true:全ファイルが存在する false:1つ以上のファイルが存在しない</returns>
        public static bool IsExistAllFilesInFolder(string FolderPath, List<string> FilesNameList)
        {
            bool result = true;
            try
            {
                string notFoundFileMessage = string.Empty;
                // Every name is checked instead of stopping at the first gap, so the message lists
                // all missing files, one bullet line each; with an empty list nothing is checked
                // and the result stays true.
                foreach (string fileName in FilesNameList)
                {
                    if (!File.Exists(Path.Combine(FolderPath, fileName)))
                    {
                        notFoundFileMessage += string.Format("・{0}\n", fileName);
                        result = false;
                    }
                }
                if (!String.IsNullOrEmpty(notFoundFileMessage))
                {
                    notFoundFileMessage = "ファイルが見つかりません。\n" + notFoundFileMessage;
                    // Thrown into this method's own catch, which also receives errors such as a
                    // null list or a name Path.Combine rejects, so every failure ends in the same
                    // warning box and a false result.
                    throw new UpdateException(notFoundFileMessage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Studyaid D.B. アップデート", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 設定xmlファイルの全ての値が妥当か確認。
        /// </summary>
        /// <returns>true:全ての値が妥当である false: 値が欠如している　または不適切である</returns>
        public static bool IsValid()
        {
            bool result = false;
            string errorMessage = "";
            try
            {
                // A system update needs one or more subjects and a data update exactly one; for
                // example a data update with math and english counts 2 and fails.
                if (IsSystem == true)
                {
                    if (GetUpdateSubjectsCount() >= 1)
                    {
                        result = true;
                    }
                    else
                    {
                        errorMessage += "●システムをアップデートする教科を指定してください。\n";
                    }
                }
                else if (IsSystem == false)
                {
                    if (GetUpdateSubjectsCount() == 1)
                    {
                        result = true;
                    }
                    else
                    {
                        errorMessage += "●データをアップデートする教科を1つだけ指定してください。\n";
                    }
                }
                else
                {
                    // IsSystem is null here when no update element gave a type of system or data.
                    errorMessage += "●typeの値が不正です。システムのアップデートかデータのアップデートかどちらかを指定してください。(type=\"system\" or \"data\")";
                }

                // These checks run whatever the type result was, so all problems are gathered into
                // one message.
                if (Features.Count() == 0)
                {
                    errorMessage += "●featureの指定がありません。\n";
                }

                if (IncludeFilesNameList.Count() == 0)
                {
                    errorMessage += "●includefileの指定がありません。\n";
                }

                // Any collected message forces false, even when a subject rule above has already
                // set result to true.
                if(!String.IsNullOrEmpty(errorMessage)){
                    throw new UpdateException(errorMessage);
                }
            }
            catch (UpdateException ex)
            {
                // Only UpdateException is caught; any other exception reaches the caller.
                MessageBox.Show(ex.Message, "Studyaid D.B. アップデート", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Counts how many of the five subject flags are true, giving a value from 0 to 5.
        /// </summary>
        private static int GetUpdateSubjectsCount()
        {
            int checkedSubjectsCount = 0;
            foreach (string item in Subjects.Keys)
            {
                if (Subjects[item])
                {
                    checkedSubjectsCount++;
                }
            }
            return checkedSubjectsCount;
        }
    }
}
