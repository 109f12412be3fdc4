using System;
using System.Security.Cryptography;

namespace StdbUpdateUsingCabs
{
    using System.Collections.Generic;

    public class InstFeature
    {
        public bool Installed { get; set; }
        public bool Selected { get; set; }
        public string AttributeName { get; set; }
        public UInt64 Size { get; set; }

        public InstFeature(string FeatureState, string AttributeName, UInt64 Size = 0)
        {
            Selected = false;
            this.AttributeName = AttributeName;
            // Only "true" in any letter case means installed; any other text, e.g. "yes", means
            // not installed. FeatureState must be non-null.
            Installed = FeatureState.ToLower() == "true";
            this.Size = Size;
        }
    }

    public class InstPackage
    {
        public string MasterName { get; set; }
        public string Id { get; set; }
        public string GroupId { get; set; }
        public string ItemNo { get; set; }
        public string Nendo { get; set; }
        public string GroupNo { get; set; }
        public string AsOldPrint { get; set; }
        public Dictionary<string, InstFeature> InstFeatures { get; set; }
        public bool Selected { get; set; }

        /// <summary>
        /// 製品単位でのインストール結果(失敗の原因などはアップデートプログラムに渡された場合に記載される)。
        /// 親(プリンセン製品)と共有部分に依存する。
        /// </summary>
        public InstallResult Status { get; set; }

        /// <summary>
        /// インストール結果の追加情報(なくてもよい)
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// 製品単位でのインストール日時(親(プリンセン製品)と共有部分に依存する)
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// "3"(印刷)のPart1CabファイルのPart1Dataタグのバージョン情報
        /// </summary>
        public VersionAttr PrintUpdateVersion { get; set; }

        /// <summary>
        /// "5"(プレゼン)のPart1CabファイルのPart1Dataタグのバージョン情報
        /// </summary>
        public VersionAttr PresenUpdateVersion { get; set; }

        public void AddInstFeature(string FeatureState, string AttributeName, UInt64 Size)
        {
            // An absent attribute leaves the feature unrecorded, rather than recorded as not
            // installed.
            if (FeatureState != null)
            {
                InstFeature iFeature = new InstFeature(FeatureState, AttributeName,Size);
                // The key is lower-cased while AttributeName keeps its casing; a second feature
                // with the same name makes Dictionary.Add throw.
                this.InstFeatures.Add(AttributeName.ToLower(), iFeature);
            }
        }

        public InstPackage(string MasterName, string Id, string GroupId, string ItemNo, string Nendo, string GroupNo, string AsOldPrint, DateTime date
            , VersionAttr PrintUpdateVersion, VersionAttr PresenUpdateVersion)
        {
            this.MasterName = MasterName;
            this.Id = Id;
            this.GroupId = GroupId;
            this.ItemNo = ItemNo;
            this.Nendo = Nendo;
            this.GroupNo = GroupNo;
            this.AsOldPrint = AsOldPrint;
            this.InstFeatures = new Dictionary<string, InstFeature>();
            this.Selected = false;
            // Status starts as None and Selected as false.
            this.Status = InstallResult.None;
            this.Date = date;
            this.PrintUpdateVersion = PrintUpdateVersion;
            this.PresenUpdateVersion = PresenUpdateVersion;
        }
    }
}
