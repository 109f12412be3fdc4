/*
 * Static helpers for reading XML attributes without case sensitivity, checking install state
 * through a package's InstFeatures dictionary, and comparing two four-part versions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace StdbUpdateUsingCabs
{
    public class Util
    {
        /// <summary>
        /// 属性値をブール型で取得する。大文字小文字を区別しない
        /// </summary>
        /// <param name="xtr">XmlTextReader</param>
        /// <param name="name">属性名</param>
        /// <returns>属性値 ブール型</returns>
        public static bool GetAttributeBool(XmlReader xtr, string name)
        {
            string value = GetAttributeCaseInsensitive(xtr, name);
            bool result = false;
            if (value != null)
            {
                // A missing attribute or any value other than "true" in some casing gives false.
                result = value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        /// <summary>
        /// 属性値を文字列で取得する。大文字小文字を区別しない
        /// </summary>
        /// <param name="xtr">XmlTextReader</param>
        /// <param name="name">属性名</param>
        /// <returns>属性値 文字列</returns>
        public static string GetAttributeCaseInsensitive(XmlReader xtr, string name)
        {
            string result = null;
            // If the element has no attributes the reader is never moved and null is returned.
            if (xtr.MoveToFirstAttribute())
            {
                do
                {
                    // Only attributes without a prefix are compared, and the first name match
                    // wins.
                    if ((xtr.Prefix == "") && (xtr.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        result = xtr.Value;
                        break;
                    }
                } while (xtr.MoveToNextAttribute());

                // Moves the reader back to the owning element so the caller can continue reading
                // from the element as before.
                xtr.MoveToElement();
            }
            return result;
        }

        /// <summary>
        /// 提供中パッケージのインストールされているかどうか判定する
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        public static bool IsProductInstalled(InstPackage package)
        {
            bool installed = false;

            // Returns true if at least one feature is installed; a package with no features gives
            // false.
            foreach (KeyValuePair<string, InstFeature> keyValuePair in package.InstFeatures)
            {
                if (keyValuePair.Value.Installed) installed = true;
            }

            return installed;
        }

        /// <summary>
        /// 指定した機能がインストールされているかどうか判定する
        /// </summary>
        /// <param name="Package"></param>
        /// <param name="FeatureName"></param>
        /// <returns></returns>
        public static bool IsSpecificFeatureInstalled(InstPackage Package, string FeatureName)
        {
            bool installed = false;
            InstFeature temp_InstFeature = null;
            // An empty name or one not found in InstFeatures gives false instead of an exception.
            if (!string.IsNullOrEmpty(FeatureName) &&
                Package.InstFeatures.TryGetValue(FeatureName, out temp_InstFeature))
            {
                installed = temp_InstFeature.Installed;
            }
            return installed;
        }

        public static bool IsVersionNewer(VersionAttr newFile, VersionAttr existingFile)
        {
            bool newer = false;

            if (newFile.Major > existingFile.Major)
                newer = true;
            else if (newFile.Major == existingFile.Major)
            {
                if (newFile.Minor > existingFile.Minor)
                    newer = true;
                else if (newFile.Minor == existingFile.Minor)
                {
                    if (newFile.Build > existingFile.Build)
                        newer = true;
                    else if ((newFile.Build == existingFile.Build) && (newFile.Private > existingFile.Private))
                        newer = true;
                }
            }
            // Equal versions give false, so only a strictly higher version counts as newer.
            return newer;
        }

    }
}
