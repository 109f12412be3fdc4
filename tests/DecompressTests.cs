using System.IO;
using Xunit;

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// UpdateXmlInfoのレイアウトxml解析と、DecompressOperationの解凍・配置
    /// </summary>
    public class DecompressTests : System.IDisposable
    {
        private readonly TestPackage package = new TestPackage();

        public void Dispose()
        {
            package.Dispose();
        }

        [Fact]
        public void Load_FollowsNestedComponentsAndFlagsFeaturesPerComponent()
        {
            string xml = package.WritePackageFile("layout.xml",
                "<update><features><feature index=\"1\"/><feature index=\"2\"/><feature index=\"3\"/></features><component Name=\"root\">" +
                "<component Name=\"bin\"><file id=\"a\" name=\"a.txt\" guid=\"{12-AB}\"/><feature index=\"1\"/><feature index=\"3\"/></component>" +
                "<component Name=\"lib\"><component Name=\"sub\"><file id=\"b\" name=\"b.txt\" guid=\"{34-CD}\"/><feature index=\"2\"/></component></component>" +
                "<component Name=\"guest\" DontCreateDirectory=\"true\"><file id=\"c\" name=\"c.txt\" guid=\"{56-EF}\"/><feature index=\"3\"/></component>" +
                "</component></update>");

            new UpdateXmlInfo("R").Load(xml);

            FileDefinition a = UpdateXmlInfo.decabFiles["a"], b = UpdateXmlInfo.decabFiles["b"], c = UpdateXmlInfo.decabFiles["c"];
            Assert.Equal(("_12AB", Path.Combine("R", "bin")), (a.Guid, a.Dir));
            Assert.Equal(new[] { true, false, true }, a.FeatureIndexFlag);
            Assert.Equal(Path.Combine("R", "lib", "sub"), b.Dir);
            Assert.Equal(new[] { false, true, false }, b.FeatureIndexFlag);
            Assert.Equal("R", c.Dir);
            Assert.Equal(new[] { false, false, true }, c.FeatureIndexFlag);
        }

        [Fact]
        public void Load_FileWithoutGuidThrowsUpdateException()
        {
            string xml = package.WritePackageFile("layout.xml",
                "<update><features><feature index=\"1\"/></features><component Name=\"root\"><file id=\"a\" name=\"a.txt\"/></component></update>");

            var error = Assert.Throws<UpdateException>(() => new UpdateXmlInfo("R").Load(xml));
            Assert.Equal("layout.xmlの読み込みに失敗しました。", error.Message);
        }

        [Fact]
        public void Unpacking_PlacesFilesForAllFeaturesOrForOneFeature()
        {
            string root = package.Dir("install", "math");
            string cab = package.Cab("Update0", "2.0", ("a.txt", 3), ("b.txt", 5));

            Assert.Equal(0, new DecompressOperation(cab, root).Unpacking(0));
            Assert.Equal(0, new DecompressOperation(cab, root).Unpacking(3));

            Assert.True(File.Exists(Path.Combine(root, "0", "a.txt")));
            Assert.True(File.Exists(Path.Combine(root, "0", "b.txt")));
            Assert.True(File.Exists(Path.Combine(root, "3", "a.txt")));
            Assert.False(File.Exists(Path.Combine(root, "3", "b.txt")));
        }

        [Fact]
        public void Unpacking_KeepsAnInstalledFileThatIsNotOlder()
        {
            string root = package.Dir("install", "math");
            string newer = TestPackage.Write(Path.Combine(root, "3", "newer.xml"), "<file CopyFileCheckVer=\"3.0\"/>");
            string same = TestPackage.Write(Path.Combine(root, "3", "same.xml"), "<file CopyFileCheckVer=\"2.0\"/>");
            string older = TestPackage.Write(Path.Combine(root, "3", "older.xml"), "<file CopyFileCheckVer=\"1.0\"/>");
            string cab = package.Cab("Update0", "2.0", ("newer.xml", 3), ("same.xml", 3), ("older.xml", 3));

            new DecompressOperation(cab, root).Unpacking(3);

            Assert.Equal("<file CopyFileCheckVer=\"3.0\"/>", File.ReadAllText(newer));
            Assert.Equal("<file CopyFileCheckVer=\"2.0\"/>", File.ReadAllText(same));
            Assert.Equal("<file CopyFileCheckVer=\"2.0\">older.xml</file>", File.ReadAllText(older));
        }

        [Fact]
        public void Unpacking_MissingCabFails()
        {
            int result = 0;

            var shown = TestPackage.RunClosingDialogs(() => result = new DecompressOperation(Path.Combine(package.PackageFolder, "none.cab"), TestPackage.Root).Unpacking(3));

            Assert.Equal(-1, result);
            Assert.Equal("Unpacking : TempフォルダにCabファイルを解凍できません。", Assert.Single(shown));
        }
    }
}
