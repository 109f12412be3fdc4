/*
 * Holds one file entry read from the update XML: its name, the directory it belongs in, a GUID
 * string, and a list of per-feature flags that start false and are switched on for the features
 * listed alongside the file.
 */
using System;
using System.Collections.Generic;

namespace StdbUpdateUsingCabs
{
    public class FileDefinition
    {
        public string Name
        {
            get;
            set;
        }

        public string Dir
        {
            get;
            set;
        }

        public string Guid
        {
            get;
            set;
        }

        /// <summary>
        /// ファイルに設定された機能番号ごとのフラグ。
        /// 機能番号が指定されていないファイルは初期値falseのままで、
        /// 解凍対象外となる
        /// </summary>
        public List<bool> FeatureIndexFlag { get; set; }

        public FileDefinition(string Name_, string Dir_, string Guid_, int FeaturesCount_ = 1)
        {
            Name = Name_;
            Dir = Dir_;
            Guid = Guid_;
            FeatureIndexFlag = new List<bool>();
            for (int i = 0; i < FeaturesCount_; i++)
            {
                FeatureIndexFlag.Add(false);
            }
        }
    }
}
