/*
 * Fixes how VersionAttr parses version strings and compares versions, and how Util.IsVersionNewer
 * agrees with it. Parsing accepts commas, pads a version to four parts, drops any extra parts and
 * throws on a non-numeric part. Comparison goes part by part, and IsSameVersion and IsEqual treat
 * null differently.
 */
using System;
using Xunit;

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// VersionAttrとUtil.IsVersionNewerのバージョン比較
    /// </summary>
    public class VersionTests
    {
        private static VersionAttr V(string version)
        {
            return VersionAttr.Parse(version);
        }

        [Fact]
        public void Parse_ReadsCommasFillsMissingPartsAndRejectsABadPart()
        {
            Assert.Equal("1.2.3.0", V("1,2,3").ToString());
            Assert.Equal("0.0.0.0", V(null).ToString());
            // A fifth part is dropped instead of rejected.
            Assert.Equal("1.2.3.4", V("1.2.3.4.5").ToString());
            Assert.Throws<FormatException>(() => V("1.x"));
        }

        [Fact]
        public void IsNewer_ComparesThePartsInOrderAndHandlesNulls()
        {
            Assert.True(VersionAttr.IsNewer(V("2.0"), V("1.9.9.9")));
            // Parts compare as numbers, so 2 is less than 10 and 1.2 is not newer than 1.10.
            Assert.False(VersionAttr.IsNewer(V("1.2"), V("1.10")));
            Assert.True(VersionAttr.IsNewer(V("1.0.0.2"), V("1.0.0.1")));
            Assert.False(VersionAttr.IsNewer(V("1.0"), V("1.0.0.0")));
            Assert.True(VersionAttr.IsNewerOrEqual(V("1.0"), V("1.0.0.0")));
            // null counts as older than any version, even 0.
            Assert.False(VersionAttr.IsNewer(null, V("1.0")));
            Assert.True(VersionAttr.IsNewer(V("0"), null));
            Assert.True(Util.IsVersionNewer(V("1.0.1"), V("1.0.0.9")));
            Assert.False(Util.IsVersionNewer(V("1.0.0.9"), V("1.0.1")));
            Assert.False(Util.IsVersionNewer(V("1.0"), V("1.0")));
        }

        [Fact]
        public void IsSameVersion_CountsTwoNullsAsTheSameUnlikeIsEqual()
        {
            Assert.True(VersionAttr.IsSameVersion(null, null));
            // IsEqual returns false when both sides are null, while IsSameVersion returns true.
            Assert.False(VersionAttr.IsEqual(null, null));
            Assert.False(VersionAttr.IsSameVersion(V("1"), null));
            Assert.True(VersionAttr.IsEqual(V("1.2"), V("1,2,0,0")));
            Assert.False(V("1.2").IsEqual(V("1.2.0.1")));
        }
    }
}
