/*
 * Loads, queries and saves the list of installed products held in a package XML, keyed by product
 * Id. Load replaces Packages from a file and Save writes it back, dropping zero versions, default
 * dates and zero sizes. The query methods read the in-memory Packages; IsEqualInstallStatus and
 * the three-argument IsEqualAllIdsInstallStatus first reload it from a path. Years come from the
 * two-digit Nendo field, and "latest in group" means the highest such year among installed
 * products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace StdbUpdateUsingCabs
{
    public class InstPackageList
    {
        /// <summary>
        /// Id - インストール状態等を保持したパッケージ一覧
        /// </summary>
        public Dictionary<string, InstPackage> Packages;

        /// <summary>
        /// Read from the packages root by Load and written back by Save.
        /// </summary>
        public string Version;

        /// <summary>
        /// 現在操作中のインストールパッケージ.
        /// </summary>
        public InstPackage CurrentPackage { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// シリーズ名. 判別に失敗している場合はnullが設定される.
        /// </summary>
        public string Series { get; set; }

        /// <summary>
        /// ネットワークインストールフラグ
        /// </summary>
        public bool NetInstall { get; set; }

        public InstPackageList()
        {
            Packages = new Dictionary<string, InstPackage>();
            NetInstall = false;
        }

        /// <summary>
        /// Sets one feature's state, adding it with size 0 if absent, then reports whether any
        /// feature of the package is installed. An unknown Id changes nothing and returns false.
        /// </summary>
        public bool UpdateInstallState(string id, string attributeName, bool state)
        {
            bool ret = false;
            InstPackage package = null;
            if (Packages.TryGetValue(id, out package))
            {
                InstFeature feature = null;
                if (package.InstFeatures.TryGetValue(attributeName.ToLower(), out feature))
                {
                    feature.Installed = state;
                }
                else
                {
                    package.InstFeatures.Add(attributeName.ToLower(), new InstFeature(state.ToString().ToLower(), attributeName, 0));
                }

                // Example: setting print to false while presen is true still returns true.
                foreach (var feature_pair in package.InstFeatures)
                {
                    feature = feature_pair.Value;
                    if (feature.Installed)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Replaces Packages with every package element in the file. A file with a repeated Id
        /// makes Dictionary.Add throw.
        /// </summary>
        public void Load(string path)
        {
            Path = path;
            // Clears first, so an exception part way through leaves only the packages read before
            // it.
            Packages.Clear();
            using (StreamReader sr = new StreamReader(path))
            using (XmlReader xr = XmlReader.Create(sr))
            {
                while (xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Element names are matched in lower case; attributes are read
                            // case-insensitively through Util.GetAttributeCaseInsensitive.
                            string nodeName = xr.LocalName.ToLower();
                            switch (nodeName)
                            {
                                case "packages":
                                    //	<packages version="1.0.0.0">
                                    Version = Util.GetAttributeCaseInsensitive(xr, "CopyFileCheckVer");
                                    break;
                                case "package":
                                    //	<package Id="0021" PrintUpdateVersion="8.7.0.2" PresenUpdateVersion="8.7.1.1" MasterName="インデックスカスタマイズ　フル解像度版第２巻(埼玉２９) Ver・８.８.８.８" GroupId="0021" Nendo="우" GroupNo="우" ItemNo="우" asoldprint="false" Date="2005/01/04" print="True" PrintSize="44010148" presen="True" PresenSize="0">
                                    string strDate = Util.GetAttributeCaseInsensitive(xr, "Date");
                                    string strPrintUpdateVersion = Util.GetAttributeCaseInsensitive(xr, "PrintUpdateVersion");
                                    string strPresenUpdateVersion = Util.GetAttributeCaseInsensitive(xr, "PresenUpdateVersion");
                                    string strMasterName = Util.GetAttributeCaseInsensitive(xr, "MasterName");
                                    string id = Util.GetAttributeCaseInsensitive(xr, "Id");
                                    string groupId = Util.GetAttributeCaseInsensitive(xr, "GroupId");
                                    string itemNo = Util.GetAttributeCaseInsensitive(xr, "ItemNo");
                                    string nendo = Util.GetAttributeCaseInsensitive(xr, "Nendo");
                                    string groupNo = Util.GetAttributeCaseInsensitive(xr, "GroupNo");
                                    string strAsOldPrint = Util.GetAttributeCaseInsensitive(xr, "asoldprint");

                                    // DateTime.Parse uses the current culture; a missing Date
                                    // gives MinValue, which Save omits.
                                    DateTime nowdate = strDate != null ? DateTime.Parse(strDate) : DateTime.MinValue;

                                    InstPackage package = new InstPackage(strMasterName, id, groupId, itemNo,
                                    nendo, groupNo, strAsOldPrint, nowdate,
                                    strPrintUpdateVersion == null ? VersionAttr.Parse("0.0.0.0") : VersionAttr.Parse(strPrintUpdateVersion),
                                    strPresenUpdateVersion == null ? VersionAttr.Parse("0.0.0.0") : VersionAttr.Parse(strPresenUpdateVersion));

                                    //	印刷
                                    string size = Util.GetAttributeCaseInsensitive(xr, "PrintSize");
                                    // A non-numeric size throws and aborts the load.
                                    UInt64 featureSize = (size == null) ? 0 : UInt64.Parse(size);
                                    package.AddInstFeature(Util.GetAttributeCaseInsensitive(xr, "Print"), "Print", featureSize);
                                    //	プレゼン
                                    size = Util.GetAttributeCaseInsensitive(xr, "PresenSize");
                                    featureSize = (size == null) ? 0 : UInt64.Parse(size);
                                    package.AddInstFeature(Util.GetAttributeCaseInsensitive(xr, "Presen"), "Presen", featureSize);

                                    //	プレゼンデータ
                                    size = Util.GetAttributeCaseInsensitive(xr, "PresenDataSize");
                                    featureSize = (size == null) ? 0 : UInt64.Parse(size);
                                    package.AddInstFeature(Util.GetAttributeCaseInsensitive(xr, "PresenData"), "PresenData", featureSize);

                                    // The package is keyed by its Id attribute; features were
                                    // stored under "print", "presen" and "presendata".
                                    Packages.Add(package.Id, package);
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                }
                xr.Close();
                sr.Close();
            }
        }

        public void Save(string path)
        {
            XmlWriterSettings xs = new XmlWriterSettings();
            xs.Indent = true;
            xs.IndentChars = "\t";
            using (XmlWriter xw = XmlWriter.Create(path, xs))
            {
                xw.WriteStartElement("packages");
                xw.WriteAttributeString("CopyFileCheckVer", Version);
                foreach (var pair in Packages)
                {
                    EmitPackageNode(xw, pair.Value);
                }
                xw.WriteEndElement();
                xw.Flush();
            }
        }

        private void EmitPackageNode(XmlWriter xw, InstPackage package)
        {
            xw.WriteStartElement("package");

            xw.WriteAttributeString("MasterName", package.MasterName);		// MasterName
            xw.WriteAttributeString("Id", package.Id);				// id
            xw.WriteAttributeString("GroupId", package.GroupId);				// GroupId
            xw.WriteAttributeString("ItemNo", package.ItemNo);				// ItemNo
            xw.WriteAttributeString("Nendo", package.Nendo);				// Nendo
            xw.WriteAttributeString("GroupNo", package.GroupNo);				// GroupNo
            xw.WriteAttributeString("asoldprint", package.AsOldPrint);		// asoldprint

            if (Util.IsVersionNewer(package.PrintUpdateVersion, VersionAttr.Parse("0.0.0.0")))
            {
                xw.WriteAttributeString("PrintUpdateVersion", package.PrintUpdateVersion.ToString());		// PrintUpdateVersion
            }
            if (Util.IsVersionNewer(package.PresenUpdateVersion, VersionAttr.Parse("0.0.0.0")))
            {
                xw.WriteAttributeString("PresenUpdateVersion", package.PresenUpdateVersion.ToString());		// PresenUpdateVersion
            }

            // ToShortDateString uses the current culture, which Load's DateTime.Parse must accept
            // when reading back.
            if (package.Date > DateTime.MinValue)
                xw.WriteAttributeString("Date", package.Date.ToShortDateString());

            foreach (var pair in package.InstFeatures)
            {
                InstFeature instfeat = pair.Value;
                string featurename = instfeat.AttributeName.ToLower();
                // Features are written as lower-case names with "true" or "false", plus e.g.
                // "printSize" only when the size is nonzero; Load reads these back
                // case-insensitively.
                xw.WriteAttributeString(featurename, instfeat.Installed ? "true" : "false");		// 情報
                if (instfeat.Size > 0)
                    xw.WriteAttributeString(featurename + "Size", instfeat.Size.ToString());	// PrintSize
            }

            xw.WriteEndElement();
        }

        #region 外部から指定したインストール状態と同じかどうか判定

        /// <summary>
        /// 外部から渡されたパッケージ情報が同じインストール状態かどうか判定する
        /// </summary>
        /// <param name="XmlPath"></param>
        /// <param name="ProductId"></param>
        /// <param name="Feature"></param>
        /// <param name="BoolStr"></param>
        /// <returns></returns>
        public bool IsEqualInstallStatus(string XmlPath, string ProductId, string Feature, string BoolStr)
        {
            // Reloads Packages from XmlPath, replacing the current contents. Feature lookup is
            // case-sensitive against lower-cased keys, so pass e.g. "print".
            bool flag = false;

            if (!File.Exists(XmlPath) || string.IsNullOrEmpty(ProductId) || string.IsNullOrEmpty(Feature))
            {
                return flag;
            }

            // BoolStr must be "true" or "false" in any case; anything else returns false.
            if (BoolStr.ToLower() != "true" && BoolStr.ToLower() != "false")
            {
                return flag;
            }

            bool installFlag = BoolStr.ToLower() == "true";

            Load(XmlPath);

            foreach (KeyValuePair<string, InstPackage> keyValuePair in Packages)
            {
                InstPackage instPackage = keyValuePair.Value;

                if (instPackage.Id == ProductId)
                {
                    InstFeature installFeature = null;
                    if (instPackage.InstFeatures.TryGetValue(Feature, out installFeature) &&
                        (installFeature.Installed == installFlag))
                    {
                        flag = true;
                    }
                    // Stops at the matching Id; if that package lacks the feature, the result is
                    // false.
                    break;
                }
            }

            return flag;
        }

        public bool IsEqualAllIdsInstallStatus(string XmlPath, string Feature, string BoolStr)
        {
            bool flag = false;

            if (!File.Exists(XmlPath) || string.IsNullOrEmpty(Feature))
            {
                return flag;
            }

            if (BoolStr.ToLower() != "true" && BoolStr.ToLower() != "false")
            {
                return flag;
            }

            bool installFlag = BoolStr.ToLower() == "true";

            Load(XmlPath);

            // Starts true, so an empty list or packages lacking the feature do not count against
            // it.
            flag = true;
            foreach (KeyValuePair<string, InstPackage> keyValuePair in Packages)
            {
                InstFeature installFeature = null;
                if (keyValuePair.Value.InstFeatures.TryGetValue(Feature, out installFeature) &&
                    (installFeature.Installed != installFlag))
                {
                    flag = false;
                    break;
                }
            }

            return flag;
        }

        /// <summary>
        /// 全てのシステムがインストールされているかどうかを判定する
        /// </summary>
        /// <returns></returns>
        public bool IsAllSystemInstalled()
        {
            // Each of print and presen must be installed in at least one package, not necessarily
            // the same one; an empty list returns false.
            bool flag = false;
            bool partFlag = false;
            List<string> SystemList = new List<string>() { "print", "presen" };

            foreach (string productSystem in SystemList)
            {
                partFlag = false;

                foreach (KeyValuePair<string, InstPackage> keyValuePair in Packages)
                {
                    partFlag |= IsInstalledFeatureFromId(keyValuePair.Key, productSystem);
                }

                if (!partFlag)
                {
                    flag = false;
                    break;
                }
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// Works on the current Packages without reloading; an exception, such as a null BoolStr,
        /// gives false.
        /// </summary>
        public bool IsEqualAllIdsInstallStatus(string FeatureStr, string BoolStr)
        {
            bool installFlag = false;
            bool ret = true;
            try
            {
                installFlag = BoolStr.ToLower() == "true";
                foreach (KeyValuePair<string, InstPackage> pair in Packages)
                {
                    InstFeature feature = null;
                    if (pair.Value.InstFeatures.TryGetValue(FeatureStr, out feature) &&
                        (feature.Installed != installFlag))
                    {
                        ret = false;
                        break;
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        #endregion
        #region 指定した書籍IDの年度・グループID・マスタ名を取得

        /// <summary>
        /// 指定した書籍IDの年度を西暦で取得
        /// </summary>
        /// <param name="Id">2バイト10進数</param>
        /// <returns>西暦（int型)</returns>
        public int GetYearFromId(string Id)
        {
            int year = -1;
            int nendo;
            InstPackage op;
            if (Packages.TryGetValue(Id, out op))
            {
                if (int.TryParse(op.Nendo, out nendo))
                {
                    // Two-digit year: 96 and above map to the 1900s, lower values to the 2000s, so
                    // "98" gives 1998 and "5" gives 2005; unparsable text or an unknown Id gives
                    // -1.
                    year = (96 <= nendo) ? (nendo + 1900) : (nendo + 2000);
                }
            }

            return year;
        }

        /// <summary>
        /// 指定した書籍IDの年度を西暦で取得
        /// </summary>
        /// <param name="Id">2バイト10進数</param>
        /// <returns>Idの年度(string)</returns>
        public string GetYearStringFromId(string Id)
        {
            string year = "";
            InstPackage op;
            if (Packages.TryGetValue(Id, out op))
            {
                year = op.Nendo;
            }

            return year;
        }

        /// <summary>
        /// 指定した書籍IDのGroupIdを取得
        /// </summary>
        /// <param name="Id">2バイト10進数</param>
        /// <returns>Idのグループ番号(string)</returns>
        public string GetGroupIdFromId(string Id)
        {
            string GroupId = "";
            // A null Id makes Dictionary.TryGetValue throw, and the catch turns that into an empty
            // string.
            try
            {
                InstPackage op;
                if (Packages.TryGetValue(Id, out op))
                {
                    GroupId = op.GroupId;
                }
            }
            catch
            {
            }

            return GroupId;
        }

        /// <summary>
        /// 指定した書籍IDのマスタ名を取得
        /// </summary>
        /// <param name="Id">2バイト10進数</param>
        /// <returns>Idのマスタ名(string)</returns>
        public string GetMasterNameFromId(string Id)
        {
            string MasterName = "";
            InstPackage op;
            if (Packages.TryGetValue(Id, out op))
            {
                MasterName = op.MasterName;
            }

            return MasterName;
        }
        /// <summary>
        /// 指定したグループIDが同一のIDを取得
        /// </summary>
        /// <param name="GroupId"></param>
        /// <returns></returns>
        public List<string> GetIdsWithSameGroupId(string GroupId)
        {

            List<string> sameGroupIds = new List<string>();
            foreach (KeyValuePair<string, InstPackage> keyValuePair in Packages)
            {
                InstPackage op = keyValuePair.Value;
                if (op.GroupId == GroupId)
                {
                    sameGroupIds.Add(op.Id);
                }
            }
            return sameGroupIds;
        }

        /// <summary>
        /// 指定したグループIDが同一のIDを取得する
        /// </summary>
        /// <param name="GroupId"></param>
        /// <param name="NewestId"></param>
        /// <param name="bContainsNewest"></param>
        /// <returns></returns>
        public List<string> GetIdsWithSameGroupId(string GroupId, string NewestId, bool bContainsNewest = true)
        {

            List<string> sameGroupIds = new List<string>();
            foreach (KeyValuePair<string, InstPackage> keyValuePair in Packages)
            {
                InstPackage op = keyValuePair.Value;
                // Keeps group members whose year does not exceed NewestId's year. An unknown
                // NewestId gives -1, so only members with unparsable years (also -1) remain.
                if (op.GroupId == GroupId &&
                    GetYearFromId(op.Id) <= GetYearFromId(NewestId))
                {
                    sameGroupIds.Add(op.Id);
                }
            }
            if (!bContainsNewest)
            {
                // With bContainsNewest false, NewestId itself is removed from the result.
                if (sameGroupIds.Contains(NewestId))
                {
                    sameGroupIds.Remove(NewestId);
                }
            }
            return sameGroupIds;
        }

        /// <summary>
        /// 供給中に含まれるインストール済みのIDかどうか判定する
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public bool IsInstalledFromId(string Id)
        {
            bool ret = false;
            InstPackage package = null;
            if (Packages.TryGetValue(Id, out package))
            {
                // Util.IsProductInstalled decides what counts as installed for the whole product.
                if (Util.IsProductInstalled(package))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// プロダクトに含まれる指定した機能がインストール済みかどうかを判定する
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Feature"></param>
        /// <returns></returns>
        public bool IsInstalledFeatureFromId(string Id, string Feature)
        {
            bool ret = false;
            InstPackage package = null;
            if (Packages.TryGetValue(Id, out package))
            {
                if (Util.IsSpecificFeatureInstalled(package, Feature))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定したグループIDの中から、インストールされたIDの中で最新のIDを取得する<br>
        /// Featureが指定されている場合、従来書籍の対象から除外する
        /// </summary>
        /// <param name="GroupId"></param>
        /// <param name="Feature"></param>
        /// <returns></returns>
        public string GetInstalledNewestIdInGroupId(string GroupId, string Feature = "")
        {
            string maxYearId = "";
            int maxYear = -1;
            int tempYear;
            bool isFeatureSpecified = !string.IsNullOrEmpty(Feature);

            List<string> ids = GetIdsWithSameGroupId(GroupId);
            foreach (string id in ids)
            {
                tempYear = GetYearFromId(id);
                // With a Feature, that feature's state is used; otherwise the product's. The year
                // must be strictly greater, so a tie keeps the Id met first, and an empty string
                // means none qualified.
                if ((isFeatureSpecified ? IsInstalledFeatureFromId(id, Feature) : IsInstalledFromId(id)) &&
                    (maxYear < tempYear))
                {
                    maxYear = tempYear;
                    maxYearId = id;
                }
            }

            return maxYearId;
        }
        #endregion
    }
}
