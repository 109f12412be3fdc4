/*
 * Reads an update XML that nests component elements and lists file and feature elements inside
 * them, and fills the static decabFiles dictionary keyed by file id. GetFeaturesCount makes a
 * first pass to count the feature elements of the features block, which fixes the length of each
 * file's flag list. Load then makes a second pass, tracking the current directory as components
 * open and close and setting each file's flags for the feature indexes found with it. Constructing
 * an instance empties the shared dictionary, so only files from loads after the latest
 * construction remain in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace StdbUpdateUsingCabs
{
    class UpdateXmlInfo
    {
        public string RootDir
        {
            get;
            set;
        }

        public string NowComponentDir
        {
            get;
            set;
        }

        public int FeaturesCount
        {
            get;
            set;
        }

        /// <summary>
        /// Shared by all instances and keyed by the file element's id attribute; the constructor
        /// clears it, and a repeated id makes Load fail.
        /// </summary>
        public static Dictionary<string, FileDefinition> decabFiles { get; set; }

        public UpdateXmlInfo(string Dir)
        {
            RootDir = Dir;
            // Starting at null lets Load recognise the outermost component and map it to RootDir.
            NowComponentDir = null;
            if (decabFiles == null)
            {
                decabFiles = new Dictionary<string, FileDefinition>();
            }
            else
            {
                decabFiles.Clear();
            }
        }

        /// <summary>
        /// Counts feature elements inside a features element, lowercasing names so FEATURE also
        /// matches; for &lt;features&gt;&lt;feature/&gt;&lt;feature/&gt;&lt;/features&gt; it
        /// returns 2. Reading stops at the first features end tag once the count is above zero, so
        /// later feature elements are not counted. There is no catch, so an unreadable or malformed
        /// file throws the reader's own exception.
        /// </summary>
        public static int GetFeaturesCount(string XmlPath)
        {
            XmlReader xtr = null;
            String elemName = "";
            bool FlagInFeatures = false;
            int FeaturesCount = 0;

            try
            {
                using (StreamReader sr = new StreamReader(XmlPath))
                {
                    xtr = XmlReader.Create(sr);

                    while (xtr.Read())
                    {
                        switch (xtr.NodeType)
                        {
                            case XmlNodeType.Element:
                                elemName = xtr.LocalName.ToLower();
                                if (elemName == "features")
                                {
                                    FlagInFeatures = true;
                                }
                                else if (elemName == "feature" && FlagInFeatures)
                                {
                                    FeaturesCount++;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                elemName = xtr.LocalName.ToLower();
                                if (elemName == "features")
                                {
                                    FlagInFeatures = false;
                                }
                                break;
                        }
                        //Featuresがきれいに記述されてればtrueの後falseがくることを想定。
                        //つまりfalse → true → falseと入り組んだ書き方をしても問題なく読み込める
                        if (!FlagInFeatures && FeaturesCount >= 1)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (xtr != null)
                {
                    xtr.Close();
                }
            }
            return FeaturesCount;
        }

        /// <summary>
        /// アップデート情報を記した設定xmlを読み込んで解析
        /// </summary>
        public void Load(string xmlPath)
        {
            XmlReader xtr = null;
            String elemName = "";
            String componentName = "";
            List<String> guestComponentFolder = new List<string>();
            List<String> fileIdStack = new List<string>();
            List<Int32> featureIndexStack = new List<int>();

            // Called before the try below, so a missing or malformed file fails here with the
            // reader's own exception rather than the UpdateException from the catch.
            FeaturesCount = GetFeaturesCount(xmlPath);
            // In that case decabFiles is left as it was, which right after the constructor means
            // empty.
            if (FeaturesCount <= 0)
            {
                //設定xmlのFeatureが0の場合は何もしない
                return;
            }

            try
            {
                using (StreamReader sr = new StreamReader(xmlPath))
                {
                    xtr = XmlReader.Create(sr);

                    while (xtr.Read())
                    {
                        switch (xtr.NodeType)
                        {
                            case XmlNodeType.Element:
                                elemName = xtr.LocalName.ToLower();
                                switch (elemName)
                                {
                                    case "component":
                                        // The first component opened becomes RootDir without
                                        // adding its Name; each nested one adds its Name as a
                                        // subdirectory unless DontCreateDirectory is exactly true,
                                        // so components a and b nested under the outermost give
                                        // root, then root\a, then root\a\b.
                                        if (NowComponentDir == null)
                                        {
                                            NowComponentDir = RootDir;
                                        }
                                        else
                                        {
                                            componentName = GetAttributeCaseInsensitive(xtr, "Name");
                                            if (GetAttributeCaseInsensitive(xtr, "DontCreateDirectory") != "true")
                                            {
                                                NowComponentDir = Path.Combine(NowComponentDir, componentName);
                                            }
                                            else
                                            {
                                                // A component that creates no directory keeps its
                                                // parent's directory and records it, so its end tag
                                                // can tell that it must not climb a level.
                                                guestComponentFolder.Add(NowComponentDir);
                                            }
                                        }
                                        break;
                                    case "file":
                                        // The guid is reduced to its characters without hyphens or
                                        // braces and given a leading underscore, so {12AB-34CD}
                                        // becomes _12AB34CD; a file element without guid makes
                                        // Replace throw, which the catch reports as a load
                                        // failure.
                                        string guid = GetAttributeCaseInsensitive(xtr, "guid").Replace("-", "");
                                        guid = guid.TrimStart('{');
                                        guid = guid.TrimEnd('}');
                                        guid = String.Format("_{0}", guid);
                                        // Dictionary.Add throws for an id that is already loaded,
                                        // which also ends Load through the catch; the id is pushed
                                        // as well so the next component end can set its flags.
                                        decabFiles.Add(GetAttributeCaseInsensitive(xtr, "id")
                                            , new FileDefinition(GetAttributeCaseInsensitive(xtr, "name")
                                                , NowComponentDir, guid, FeaturesCount)
                                        );
                                        fileIdStack.Add(GetAttributeCaseInsensitive(xtr, "id"));
                                        break;
                                    case "feature":
                                        if (fileIdStack.Count <= 0)
                                        {
                                            //File要素がFeature要素より先に出るはずであり、
                                            //そうでないFeature要素は無視する。
                                            break;
                                        }
                                        // Feature indexes are 1-based and are gathered only after
                                        // a file has been seen since the last component end; a
                                        // non-numeric index throws and fails the load.
                                        featureIndexStack.Add(Int32.Parse(GetAttributeCaseInsensitive(xtr, "index")));
                                        break;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                elemName = xtr.LocalName.ToLower();
                                if (elemName == "component")
                                {
                                    // Contains compares path text and Remove drops a single
                                    // matching entry, so nested components that create no
                                    // directory each undo only their own entry.
                                    if (guestComponentFolder.Contains(NowComponentDir))
                                    {
                                        //cabデータを直接置くコンポーネントはここに来る
                                        guestComponentFolder.Remove(NowComponentDir);
                                    }
                                    else
                                    {
                                        //その他は上がる
                                        NowComponentDir = Path.GetDirectoryName(NowComponentDir);
                                    }

                                    //解凍試験・データアップデートのケース
                                    //ここに来る段階で直接cabデータを置くコンポーネントEndが来ている。
                                    if (fileIdStack.Count > 0 && featureIndexStack.Count > 0)
                                    {
                                        // Every file gathered since the previous component end
                                        // gets every gathered feature index; with FeaturesCount 3,
                                        // files A and B and features 1 and 3 each end with flags
                                        // true, false, true. An index of 0 or above FeaturesCount
                                        // throws ArgumentOutOfRangeException, which the catch
                                        // turns into a load failure.
                                        foreach(String fileId in fileIdStack)
                                        {
                                            FileDefinition decabFileDef;

                                            if (decabFiles.TryGetValue(fileId, out decabFileDef))
                                            {
                                                foreach(Int32 featureId in featureIndexStack)
                                                {
                                                    decabFileDef.FeatureIndexFlag[featureId - 1] = true;
                                                }
                                            }
                                        }
                                    }
                                    // Both lists are cleared at every component end, even when one
                                    // was empty, so files and features pair up only within the
                                    // span closed by this end tag.
                                    fileIdStack.Clear();
                                    featureIndexStack.Clear();
                                }
                                break;
                        }
                    }
                }
            }
            catch
            {
                // Any failure inside the try is reported as an UpdateException whose message names
                // only the file.
                throw new UpdateException(String.Format("{0}の読み込みに失敗しました。", Path.GetFileName(xmlPath)));
            }
            finally
            {
                if (xtr != null)
                {
                    xtr.Close();
                }
            }
        }

        /// <summary>
        /// 属性名の大文字小文字を区別せずに属性値を取得する
        /// </summary>
        private string GetAttributeCaseInsensitive(XmlReader xtr, string name)
        {
            // Returns null when no unprefixed attribute matches; for example the name guid matches
            // GUID or Guid.
            string value = null;
            // 属性で絞り込んで移動
            if (xtr.MoveToFirstAttribute())
            {
                do
                {
                    // Prefixed attributes such as xmlns:x are skipped, and names are compared
                    // ignoring case under the current culture.
                    if (xtr.Prefix == "" &&
                        xtr.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        value = xtr.Value;
                        break;
                    }
                } while (xtr.MoveToNextAttribute());

                // Moving back to the element is required because Load reads further attributes of
                // the same element and then continues with Read from it.
                xtr.MoveToElement();
            }
            return value;
        }
    }
}
