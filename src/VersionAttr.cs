/*
 * Holds a four-part version number parsed from dotted or comma-separated text and compares
 * versions part by part in the order Major, Minor, Build, Private. The static comparisons accept
 * null arguments, each with its own rule for them.
 */
using System;

namespace StdbUpdateUsingCabs
{
    public class VersionAttr
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Private { get; set; }

        public static VersionAttr Parse(string str)
        {
            VersionAttr ver = new VersionAttr();
            ver.Major = 0;
            ver.Minor = 0;
            ver.Build = 0;
            ver.Private = 0;

            if (str != null)
            {
                str = str.Replace(',', '.');
                String[] values = str.Split('.');

                if (values.Length >= 1)
                {
                    ver.Major = Int32.Parse(values[0]);
                }

                if (values.Length >= 2)
                {
                    ver.Minor = Int32.Parse(values[1]);
                }

                if (values.Length >= 3)
                {
                    ver.Build = Int32.Parse(values[2]);
                }

                if (values.Length >= 4)
                {
                    ver.Private = Int32.Parse(values[3]);
                }
            }

            return ver;
        }

        public static bool IsNewer(VersionAttr VerA, VersionAttr VerB)
        {
            bool isA = false;

            if (VerA != null && VerB != null)
            {
                if (VerA.Major > VerB.Major)
                {
                    isA = true;
                }
                else if (VerA.Major < VerB.Major)
                {
                    isA = false;
                }
                else if (VerA.Minor > VerB.Minor)
                {
                    isA = true;
                }
                else if (VerA.Minor < VerB.Minor)
                {
                    isA = false;
                }
                else if (VerA.Build > VerB.Build)
                {
                    isA = true;
                }
                else if (VerA.Build < VerB.Build)
                {
                    isA = false;
                }
                else if (VerA.Private > VerB.Private)
                {
                    isA = true;
                }
            }
            else if (VerA == null)
            {
                isA = false;
            }
            else
            {
                isA = true;
            }
            return isA;
        }

        public static bool IsSameVersion(VersionAttr VerA, VersionAttr VerB)
        {
            bool isSameVer = false;

            // Two nulls count as the same version, but one null against a version does not.
            if (VerA == null && VerB == null)
            {
                isSameVer = true;
            }
            else if (VerA != null && VerB != null)
            {
                isSameVer = 
                    VerA.Major == VerB.Major &&
                    VerA.Minor == VerB.Minor &&
                    VerA.Private == VerB.Private &&
                    VerA.Build == VerB.Build;
            }

            return isSameVer;
        }

        public static bool IsNewerOrEqual(VersionAttr VerA, VersionAttr VerB)
        {
            // With both arguments null IsNewer is false but IsSameVersion is true, so the result
            // is true.
            return IsNewer(VerA, VerB) || IsSameVersion(VerA, VerB);
        }

        public bool IsZeroVersion()
        {
            return Major == 0 && Minor == 0 && Build == 0 && Private == 0;
        }

        public bool IsEqual(VersionAttr ver)
        {
            bool flag = false;
            // A null argument gives false.
            if (ver != null)
            {
                flag = 
                    Major == ver.Major &&
                    Minor == ver.Minor &&
                    Build == ver.Build &&
                    Private == ver.Private;
            }
            return flag;
        }

        public static bool IsEqual(VersionAttr VerA, VersionAttr VerB)
        {
            // Unlike IsSameVersion, two null arguments are not equal here.
            bool flag = false;
            if (VerA != null && VerB != null)
            {
                flag = 
                    VerA.Major == VerB.Major &&
                    VerA.Minor == VerB.Minor &&
                    VerA.Build == VerB.Build &&
                    VerA.Private == VerB.Private;
            }
            return flag;
        }

        public override string ToString()
        {
            // Always prints four parts, so the result of Parse("3,1") prints as 3.1.0.0.
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Private);
        }
    }
}
