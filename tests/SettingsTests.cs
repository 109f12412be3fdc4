/*
 * Checks how UpdateSettingsXmlInfo.Read turns the settings XML into its static members, and which
 * combinations IsValid rejects. Read wraps each fragment in a settings element and writes it to
 * the package folder first. The static values outlive a test, so some tests seed a value before
 * reading to show that Read overwrites it.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// UpdateSettingsXmlInfoの読み込みと妥当性の規則
    /// </summary>
    public class SettingsTests : System.IDisposable
    {
        private readonly TestPackage package = new TestPackage();

        public void Dispose()
        {
            package.Dispose();
        }

        private void Read(string settings)
        {
            UpdateSettingsXmlInfo.Read(package.WritePackageFile("UpdateSettings.xml", "<settings>" + settings + "</settings>"));
        }

        [Theory]
        [InlineData("type=\"system\" showlicense=\"1\"", true, true)]
        [InlineData("type=\"DATA\" showlicense=\"true\"", false, true)]
        [InlineData("type=\"full\" showlicense=\"True\"", null, false)]
        public void Read_SetsTheTypeAndTheLicenceFlag(string update, bool? isSystem, bool showLicense)
        {
            // Starts at true so the third row proves Read clears it. The rows show that "1" and
            // "true" turn the flag on and "True" does not, that the type matches "DATA" in any
            // case, and that an unknown type leaves IsSystem null.
            UpdateSettingsXmlInfo.IsShowLicense = true;

            Read("<update " + update + "/>");

            Assert.Equal(isSystem, UpdateSettingsXmlInfo.IsSystem);
            Assert.Equal(showLicense, UpdateSettingsXmlInfo.IsShowLicense);
        }

        [Fact]
        public void Read_SetsSubjectsDropsABadFeatureAndKeepsIncludeFilesOnce()
        {
            // civics is seeded true, and afterwards only math and science are set, so "yes" is not
            // accepted and the seeded value does not survive the read.
            UpdateSettingsXmlInfo.Subjects["civics"] = true;

            Read("<subject math=\"1\" science=\"true\" english=\"yes\"/>" +
                 "<feature index=\"x\" attributename=\"bad\"/><feature index=\"3\" attributename=\"print\" installjudgefile=\"3\\print.exe\"/>" +
                 "<file name=\"outside.cab\"/><includefile><file name=\"a.cab\"/><file name=\"a.cab\"/><file name=\"a.xml\"/></includefile>");

            Assert.Equal(new[] { "math", "science" }, UpdateSettingsXmlInfo.Subjects.Where(subject => subject.Value).Select(subject => subject.Key));
            // The feature with the non-numeric index "x" is dropped, leaving only index 3.
            Feature feature = Assert.Single(UpdateSettingsXmlInfo.Features);
            Assert.Equal(3, feature.index);
            Assert.Equal("3\\print.exe", feature.installJudgeFilePath);
            // A file element outside includefile is ignored, and the duplicate a.cab is kept once.
            Assert.Equal(new[] { "a.cab", "a.xml" }, UpdateSettingsXmlInfo.IncludeFilesNameList);
        }

        /// <summary>
        /// Rows: a system update accepts several subjects, math="0" leaves no subject selected, a
        /// data update needs exactly one subject, and both a feature and an include file are
        /// required.
        /// </summary>
        [Theory]
        [InlineData("system", "math=\"1\" science=\"1\"", true, true, true)]
        [InlineData("system", "math=\"0\"", true, true, false)]
        [InlineData("data", "math=\"1\"", true, true, true)]
        [InlineData("data", "math=\"1\" science=\"1\"", true, true, false)]
        [InlineData("data", "math=\"1\"", false, true, false)]
        [InlineData("data", "math=\"1\"", true, false, false)]
        public void IsValid_ChecksSubjectCountFeatureAndIncludeFile(string type, string subjects, bool feature, bool includeFile, bool valid)
        {
            Read(string.Format("<update type=\"{0}\"/><subject {1}/>{2}{3}", type, subjects,
                feature ? "<feature index=\"3\"/>" : "", includeFile ? "<includefile><file name=\"a.cab\"/></includefile>" : ""));

            bool result = true;
            // A failing check is expected to show one dialog, which the timer records and closes.
            List<string> shown = TestPackage.RunClosingDialogs(() => result = UpdateSettingsXmlInfo.IsValid());

            Assert.Equal(valid, result);
            Assert.Equal(valid ? 0 : 1, shown.Count);
        }
    }
}
