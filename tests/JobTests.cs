/*
 * Runs the updater end to end against a throwaway package folder and install tree built by
 * TestPackage. Each test writes the settings XML, cabs and helper XML files into the package
 * folder. It then drives Program.Main or a StartUpdateForm through TestPackage's dialog-closing
 * timer and checks the files left in the install folders and the message texts recorded along the
 * way. Tests that call package.Settings have the settings already read before the form opens,
 * while the Program.Main tests only write UpdateSettings.xml and leave the reading to Main.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// アップデーターの各ジョブを、プログラムが組み立てるとおりに通すテスト
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets a fresh TestPackage whose
        /// constructor wipes the temp root and resets the static updater state.
        /// </summary>
        private readonly TestPackage package = new TestPackage();

        public void Dispose()
        {
            package.Dispose();
        }

        /// <summary>
        /// Three settings that fail in different ways: malformed XML, an unknown update type, and
        /// an include file that was never written to the package folder.
        /// </summary>
        [Theory]
        [InlineData("<settings>", "UpdateSettings.xmlの読み込みに失敗しました。")]
        [InlineData("<settings><update type=\"full\"/><subject math=\"1\"/><feature index=\"3\"/><includefile><file name=\"a.cab\"/></includefile></settings>", "typeの値が不正です")]
        [InlineData("<settings><update type=\"system\"/><subject math=\"1\"/><feature index=\"3\"/><includefile><file name=\"a.cab\"/></includefile></settings>", "ファイルが見つかりません。\n・a.cab")]
        public void Start_BadSettingsWarnAndShowNoDialog(string settings, string warning)
        {
            package.WritePackageFile("UpdateSettings.xml", settings);

            // The start form is set to be cancelled, so if it did appear it would be recorded and
            // closed instead of blocking the run, and the last assertion would then fail.
            var shown = TestPackage.RunClosingDialogs(Program.Main, startFormButton: "cancelButton");

            Assert.Contains(shown, text => text.Contains(warning));
            Assert.DoesNotContain("StartUpdateForm", shown);
        }

        [Fact]
        public void Cancel_ClosesTheDialogAndChangesNothing()
        {
            // Feature 3 puts 3\print.exe in the install folder, which matches the installjudgefile
            // given in the settings.
            string folder = package.Install("math", "0021", 3);
            package.Cab("Update0_System", "2.0", ("new.txt", 3));
            package.WritePackageFile("UpdateSettings.xml", "<settings><update type=\"system\"/><subject math=\"1\"/>" +
                "<feature index=\"3\" installjudgefile=\"3\\print.exe\"/><includefile><file name=\"Update0_System.cab\"/></includefile></settings>");

            var shown = TestPackage.RunClosingDialogs(Program.Main, startFormButton: "cancelButton");

            // Only the start form is recorded, so cancelling shows no message box.
            Assert.Equal(new[] { "StartUpdateForm" }, shown);
            // new.txt is absent from math's feature 3 folder, so the update never ran.
            Assert.False(File.Exists(Path.Combine(folder, "3", "new.txt")));
            // The TestPackage constructor created the work folder, so this checks that cancelling
            // deletes it.
            Assert.False(Directory.Exists(Program.TempWorkGuidFolderPath));
        }

        /// <summary>
        /// No Install call is made, so no subject folder exists; the type argument breaks out of
        /// its quotes to add showlicense to the update element.
        /// </summary>
        [Fact]
        public void NoTargetProductInstalled_WarnsBeforeTheLicence()
        {
            package.Settings("system\" showlicense=\"1", "math=\"1\"", "Update0_System.cab");
            package.Cab("Update0_System", "2.0", ("new.txt", 3));
            package.WritePackageFile("License.rtf", @"{\rtf1 License}");

            var shown = TestPackage.ClickStart();

            // The warning is the only recorded text, so the licence form is never reached.
            Assert.Equal(new[] { "アップデート対象教科の商品がインストールされていません。" }, shown);
        }

        /// <summary>
        /// The button name is passed through ClickStart to the timer, which presses it on the
        /// licence form.
        /// </summary>
        [Theory]
        [InlineData("agreeButton", true)]
        [InlineData("disagreeButton", false)]
        public void Licence_DeclinedChangesNothingAcceptedUpdates(string button, bool updated)
        {
            string folder = package.Install("math", "0021", 3);
            package.Settings("system\" showlicense=\"1", "math=\"1\"", "Update0_System.cab");
            package.Cab("Update0_System", "2.0", ("new.txt", 3));
            package.WritePackageFile("License.rtf", @"{\rtf1 License}");

            var shown = TestPackage.ClickStart(button);

            Assert.Equal("LicenseForm", shown.First());
            Assert.Equal(updated, File.Exists(Path.Combine(folder, "3", "new.txt")));
        }

        [Fact]
        public void SystemUpdate_PlacesFilesDeletesMergesAndInstallsFonts()
        {
            // math has features 3 and 5 and science only feature 3, so the two folders should
            // receive different files from the same cab.
            string math = package.Install("math", "0021", 3, 5);
            string science = package.Install("science", "0031", 3);
            TestPackage.Write(Path.Combine(math, "3", "old.txt"), "");
            TestPackage.Write(Path.Combine(math, "3", "old_a.txt"), "");
            package.Settings("system", "math=\"1\" science=\"1\"", "Update0_System.cab");
            package.Cab("Update0_System", "2.0", ("print.txt", 3), ("presen.txt", 5));
            package.WritePackageFile("DelFileList.xml", "<delfiles><file path=\"3\\old.txt\"/><file path=\"3\\old_*.txt\"/></delfiles>");
            package.WritePackageFile("AllUpdateFiles.xml", "<updatefiles><updatefile path=\"3\\print.txt\"/></updatefiles>");
            // The title is unique to each run, but the file name is fixed, so the finally block
            // can find and delete the installed copy.
            string fontTitle = "StdbTestFont" + Guid.NewGuid().ToString("N");
            package.WritePackageFile("FontList.xml", string.Format("<fonts><font title=\"{0}\" file=\"StdbTestFont.ttf\"/></fonts>", fontTitle));
            package.WritePackageFile("StdbTestFont.ttf", "font");
            // The font is expected to be copied into the system fonts folder under its package
            // file name.
            string installedFont = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "StdbTestFont.ttf");
            try
            {
                var shown = TestPackage.ClickStart();

                Assert.True(File.Exists(Path.Combine(math, "3", "print.txt")));
                Assert.True(File.Exists(Path.Combine(math, "5", "presen.txt")));
                Assert.True(File.Exists(Path.Combine(science, "3", "print.txt")));
                // science lacks feature 5, so presen.txt is skipped and its 5 folder is never
                // created.
                Assert.False(Directory.Exists(Path.Combine(science, "5")));
                // DelFileList.xml entries take both an exact path and a wildcard pattern, and each
                // one removes its match.
                Assert.False(File.Exists(Path.Combine(math, "3", "old.txt")));
                Assert.False(File.Exists(Path.Combine(math, "3", "old_a.txt")));
                // AllUpdateFiles.xml is checked in science's folder even though it was written
                // only to the package folder.
                Assert.Contains("3\\print.txt", File.ReadAllText(Path.Combine(science, "AllUpdateFiles.xml")));
                Assert.Equal("font", File.ReadAllText(installedFont));
                Assert.Contains(shown, text => text.StartsWith("システムのアップデート結果") && text.Contains(math) && text.Contains(science));
                Assert.Contains(shown, text => text.Contains("フォントを追加インストールしました。"));
            }
            finally
            {
                // Removes the installed font even when an assertion above fails.
                File.Delete(installedFont);
            }
        }

        [Fact]
        public void DataUpdate_PlacesFilesAndWritesTheVersion()
        {
            string math = package.Install("math", "0021", 3);
            package.Settings("data", "math=\"1\"", "Data1.cab");
            package.Cab("Data1", "1.2", ("unit1.txt", 3));

            var shown = TestPackage.ClickStart();
            Assert.True(File.Exists(Path.Combine(math, "3", "unit1.txt")));
            // The cab version "1.2" is written into Data\inst_package.xml padded to four parts.
            Assert.Contains("PrintUpdateVersion=\"1.2.0.0\"", File.ReadAllText(Path.Combine(math, "Data", "inst_package.xml")));
            Assert.StartsWith("データのアップデート結果", shown.First());
            // The closing message is the last text shown.
            Assert.Equal("データのアップデートを終了します。\nOKをクリックしてください。", shown.Last());
        }

        /// <summary>
        /// The settings list only Data1.cab, yet Update0_System.cab also sits in the package
        /// folder, and the run is expected to go on to the system update.
        /// </summary>
        [Fact]
        public void DataUpdateWithSystemCabs_ChainsIntoTheSystemUpdate()
        {
            string math = package.Install("math", "0021", 3);
            package.Settings("data", "math=\"1\"", "Data1.cab");
            package.Cab("Data1", "1.2", ("unit1.txt", 3));
            package.Cab("Update0_System", "2.0", ("print.txt", 3));

            var shown = TestPackage.ClickStart();

            Assert.True(File.Exists(Path.Combine(math, "3", "unit1.txt")));
            Assert.True(File.Exists(Path.Combine(math, "3", "print.txt")));
            Assert.Contains(shown, text => text.StartsWith("データのアップデートを終了し、システムのアップデートを開始します。"));
            Assert.Contains(shown, text => text.StartsWith("システムのアップデート結果"));
            // After the chained run, IsSystem reads false.
            Assert.False(UpdateSettingsXmlInfo.IsSystem);
        }

        /// <summary>
        /// 種類に応じたアップデート(インストール済みの数学、機能3)を用意する
        /// </summary>
        private string PrepareUpdate(string type)
        {
            string math = package.Install("math", "0021", 3);
            // A system update uses the Update0_System cab name and any other type uses Data1; both
            // put new.txt under feature 3.
            string cab = type == "system" ? "Update0_System" : "Data1";
            package.Settings(type, "math=\"1\"", cab + ".cab");
            package.Cab(cab, "1.2", ("new.txt", 3));
            return math;
        }

        /// <summary>
        /// Entries in DelFileListAddConditions.xml carry a product Id: 0021 matches the installed
        /// math product and 0099 does not, so other.txt must survive.
        /// </summary>
        [Theory]
        [InlineData("system")]
        [InlineData("data")]
        public void ConditionalDeletion_RunsAfterEitherUpdate(string type)
        {
            string math = PrepareUpdate(type);
            TestPackage.Write(Path.Combine(math, "3", "installed.txt"), "");
            TestPackage.Write(Path.Combine(math, "3", "other.txt"), "");
            TestPackage.Write(Path.Combine(math, "3", "wild_a.txt"), "");
            package.WritePackageFile("DelFileListAddConditions.xml",
                "<delfiles><file path=\"3\\installed.txt\" Id=\"0021\"/><file path=\"3\\other.txt\" Id=\"0099\"/><file path=\"3\\wild_*.txt\" Id=\"0021\"/></delfiles>");

            TestPackage.ClickStart();

            Assert.False(File.Exists(Path.Combine(math, "3", "installed.txt")));
            Assert.True(File.Exists(Path.Combine(math, "3", "other.txt")));
            Assert.False(File.Exists(Path.Combine(math, "3", "wild_a.txt")));
        }

        [Theory]
        [InlineData("system")]
        [InlineData("data")]
        public void CacheCreator_RunsAfterEitherUpdate(string type)
        {
            string math = PrepareUpdate(type);
            // CacheCreator.exe is taken from the test output folder and placed in the install
            // folder, where the updater is expected to run it after placing files.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CacheCreator.exe"), Path.Combine(math, "CacheCreator.exe"));

            TestPackage.ClickStart();

            // Cache.txt must list new.txt by its path relative to the install folder.
            Assert.Contains(Path.Combine("3", "new.txt"), File.ReadAllLines(Path.Combine(math, "Cache.txt")));
        }

        [Fact]
        public void UnexpectedError_IsShownAsAWarning()
        {
            // A conditional deletion entry with a five-part version attribute is expected to make
            // the run fail.
            PrepareUpdate("system");
            package.WritePackageFile("DelFileListAddConditions.xml", "<delfiles><file path=\"3\\new.txt\" Id=\"0021\" version=\"1.2.3.4.5\"/></delfiles>");

            var shown = TestPackage.ClickStart();

            // The failure surfaces as the generic error warning, which is the last message shown.
            Assert.StartsWith("アップデート中にエラーが発生しました。", shown.Last());
        }

        [Fact]
        public void ErrorLog_RecordsAFailedFolder()
        {
            string math = package.Install("math", "0021", 3);
            package.Settings("system", "math=\"1\"", "Update0_System.cab");
            package.WritePackageFile("Update0_System.cab", "not a cab");

            var shown = TestPackage.ClickStart();

            Assert.Contains(shown, text => text.Contains("アップデートに失敗したフォルダ:\n・" + math));
            // The error log sits in the package folder and is read as Shift_JIS.
            string log = File.ReadAllText(Path.Combine(package.PackageFolder, "ErrorLog.txt"), Encoding.GetEncoding("SHIFT_JIS"));
            Assert.Contains("システムのアップデートに失敗しました。 (" + math + ")", log);
        }
    }
}
