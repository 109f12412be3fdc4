using System;
using System.IO;
using Xunit;

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// AllUpdateFilesXml、FontListXml、DelFileListXml、DelFileListAddConditionsXmlの規則
    /// </summary>
    public class FileListTests : IDisposable
    {
        private readonly TestPackage package = new TestPackage();
        private readonly string root;

        public FileListTests()
        {
            root = package.Dir("install", "math");
        }

        public void Dispose()
        {
            package.Dispose();
        }

        /// <summary>
        /// インストールフォルダにバージョン1.0のファイルを書く
        /// </summary>
        private string WriteInstalled(params string[] parts)
        {
            return TestPackage.Write(Path.Combine(root, Path.Combine(parts)), "<file CopyFileCheckVer=\"1.0\"/>");
        }

        [Fact]
        public void Merge_AddsNewPathsOnceAndRewritesOnlyWhenSomethingIsAdded()
        {
            string from = package.WritePackageFile("from.xml", "<updatefiles><updatefile path=\"a\"/><updatefile path=\"b\"/><updatefile path=\"a\"/></updatefiles>");
            string to = package.WritePackageFile("to.xml", "<updatefiles><updatefile path=\"b\"/><updatefile path=\"c\"/></updatefiles>");
            string same = package.WritePackageFile("same.xml", "<updatefiles>\n<updatefile path=\"a\"/><updatefile path=\"b\"/></updatefiles>");
            string withFrom = package.WritePackageFile("withFrom.xml", "<updatefiles/>");

            AllUpdateFilesXml.Merge(from, to, false);
            AllUpdateFilesXml.Merge(from, same, false);
            AllUpdateFilesXml.Merge(from, withFrom, true);

            Assert.Equal(new[] { "b", "c", "a" }, AllUpdateFilesXml.ReadAddUpdateFilesXml(to));
            Assert.Equal("<updatefiles>\n<updatefile path=\"a\"/><updatefile path=\"b\"/></updatefiles>", File.ReadAllText(same));
            Assert.Equal(new[] { "a", "b", from }, AllUpdateFilesXml.ReadAddUpdateFilesXml(withFrom));
        }

        [Fact]
        public void GetTitleAndFontFilesFromXml_KeepsTheFirstFileOfATitle()
        {
            string xml = package.WritePackageFile("FontList.xml",
                "<fonts><font title=\"A\" file=\"a1.ttf\"/><font title=\"A\" file=\"a2.ttf\"/><font title=\"B\"/></fonts>");

            var fonts = FontListXml.GetTitleAndFontFilesFromXml(xml);

            Assert.Equal("a1.ttf", Assert.Single(fonts).Value);
        }

        [Fact]
        public void DelFileList_DeletesFoldersWholeAndFilesByTheirConditions()
        {
            string outside = TestPackage.Write(Path.Combine(TestPackage.Root, "install", "outside.xml"), "");
            string folder = WriteInstalled("folder", "a.xml");
            string tmp = WriteInstalled("dir", "a.tmp");
            string kept = WriteInstalled("dir", "a.txt");
            string dated = WriteInstalled("dated.xml");
            File.SetLastWriteTime(dated, new DateTime(2020, 1, 2, 3, 4, 5));
            string otherDate = WriteInstalled("other_date.xml");
            string sameVersion = WriteInstalled("v1.xml");
            string otherVersion = WriteInstalled("v2.xml");
            string textWithVersion = WriteInstalled("v.txt");
            DelFileListXml.Read(package.WritePackageFile("DelFileList.xml", "<delfiles>" +
                "<file path=\"../outside.xml\"/><folder path=\"folder\"/><file path=\"dir\" ext=\".TMP\"/>" +
                "<file path=\"dated.xml\" date=\"2020/01/02 03:04:05\"/><file path=\"other_date.xml\" date=\"2020/01/02\"/>" +
                "<file path=\"v1.xml\" CopyFileCheckVer=\"1.0\"/><file path=\"v2.xml\" CopyFileCheckVer=\"2.0\"/><file path=\"v.txt\" CopyFileCheckVer=\"1.0\"/>" +
                "</delfiles>"), root);

            DelFileListXml.Delete();

            Assert.True(File.Exists(outside));
            Assert.False(Directory.Exists(Path.GetDirectoryName(folder)));
            Assert.False(File.Exists(tmp));
            Assert.True(File.Exists(kept));
            Assert.False(File.Exists(dated));
            Assert.True(File.Exists(otherDate));
            Assert.False(File.Exists(sameVersion));
            Assert.True(File.Exists(otherVersion));
            Assert.True(File.Exists(textWithVersion));
        }

        [Fact]
        public void DelFileListAddConditions_RemovesUpToTheProductsNewestUpdateVersion()
        {
            TestPackage.Write(Path.Combine(root, "Data", "inst_package.xml"), "<packages>" +
                "<package Id=\"0021\" PrintUpdateVersion=\"2.1\" PresenUpdateVersion=\"2.3\" print=\"true\" presen=\"true\"/>" +
                "<package Id=\"0022\" print=\"false\" presen=\"false\"/></packages>");
            string noVersion = WriteInstalled("no_version.txt");
            string older = WriteInstalled("older.txt");
            string newer = WriteInstalled("newer.txt");
            string notInstalled = WriteInstalled("not_installed.txt");
            string unknown = WriteInstalled("unknown.txt");
            string folder = WriteInstalled("folder", "a.txt");
            DelFileListAddConditionsXml.Read(package.WritePackageFile("DelFileListAddConditions.xml", "<delfiles>" +
                "<file path=\"no_version.txt\" Id=\"0021\"/><file path=\"older.txt\" Id=\"0021\" version=\"2,2\"/><file path=\"newer.txt\" Id=\"0021\" version=\"2.4\"/>" +
                "<file path=\"not_installed.txt\" Id=\"0022\"/><file path=\"unknown.txt\" Id=\"0099\"/><folder path=\"folder\" Id=\"0021\"/></delfiles>"), root);

            DelFileListAddConditionsXml.Delete();

            Assert.False(File.Exists(noVersion));
            Assert.False(File.Exists(older));
            Assert.True(File.Exists(newer));
            Assert.True(File.Exists(notInstalled));
            Assert.True(File.Exists(unknown));
            Assert.False(Directory.Exists(Path.GetDirectoryName(folder)));
        }

        [Fact]
        public void DelFileListAddConditions_VersionOfMoreThanFourPartsThrows()
        {
            string xml = package.WritePackageFile("DelFileListAddConditions.xml", "<delfiles><file path=\"a.txt\" Id=\"0021\" version=\"1.2.3.4.5\"/></delfiles>");

            var shown = TestPackage.RunClosingDialogs(() => Assert.Throws<InvalidVersionNumberException>(() => DelFileListAddConditionsXml.Read(xml, root)));

            Assert.StartsWith("バージョン番号が不正です。", Assert.Single(shown));
        }

        [Fact]
        public void ErrorLog_WritesNothingBeforeSetPathThenTheLineWithItsSubLine()
        {
            string log = Path.Combine(package.PackageFolder, "ErrorLog.txt");
            ErrorLog.SetPath(null);
            ErrorLog.Output("パスなし");
            ErrorLog.SetPath(log);

            ErrorLog.Output("失敗しました。", "詳細");
            ErrorLog.Output("", "空の行");

            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d ： 失敗しました。 \(詳細\)\r\n$",
                File.ReadAllText(log, System.Text.Encoding.GetEncoding("SHIFT_JIS")));
        }
    }
}
