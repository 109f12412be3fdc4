using System.IO;
using System.Linq;
using Xunit;

namespace StdbUpdateUsingCabs.Tests
{
    /// <summary>
    /// InstPackageListとInstPackageXmlによるinst_package.xmlの読み書き
    /// </summary>
    public class InstPackageTests : System.IDisposable
    {
        private readonly TestPackage package = new TestPackage();

        public void Dispose()
        {
            package.Dispose();
        }

        private string WritePackages(params string[] packages)
        {
            return TestPackage.Write(Path.Combine(TestPackage.Root, "Data", "inst_package.xml"),
                "<packages CopyFileCheckVer=\"1.0.0.0\">" + string.Concat(packages.Select(attributes => "<package " + attributes + "/>")) + "</packages>");
        }

        private InstPackageList Load(params string[] packages)
        {
            InstPackageList list = new InstPackageList();
            list.Load(WritePackages(packages));
            return list;
        }

        [Fact]
        public void SaveAndLoad_KeepThePackages()
        {
            InstPackageList list = Load("MasterName=\"m\" Id=\"0021\" GroupId=\"21\" ItemNo=\"1\" Nendo=\"24\" GroupNo=\"2\" asoldprint=\"false\" " +
                "PrintUpdateVersion=\"1.2\" Date=\"2024/04/01\" Print=\"True\" PrintSize=\"100\" presen=\"false\"");
            string saved = Path.Combine(TestPackage.Root, "saved.xml");

            list.Save(saved);
            InstPackageList loaded = new InstPackageList();
            loaded.Load(saved);

            InstPackage result = loaded.Packages["0021"];
            Assert.Equal("1.0.0.0", loaded.Version);
            Assert.Equal(("m", "21", "24", "false"), (result.MasterName, result.GroupId, result.Nendo, result.AsOldPrint));
            Assert.Equal("1.2.0.0", result.PrintUpdateVersion.ToString());
            Assert.True(result.PresenUpdateVersion.IsZeroVersion());
            Assert.Equal(new System.DateTime(2024, 4, 1), result.Date);
            Assert.Equal(new[] { "print", "presen" }, result.InstFeatures.Keys);
            Assert.True(result.InstFeatures["print"].Installed);
            Assert.Equal(100UL, result.InstFeatures["print"].Size);
            Assert.False(result.InstFeatures["presen"].Installed);
        }

        [Fact]
        public void UpdateInstallState_SetsOrAddsTheFeatureAndTellsIfAnyIsInstalled()
        {
            InstPackageList list = Load("Id=\"0021\" print=\"true\"");

            Assert.False(list.UpdateInstallState("0099", "print", true));
            Assert.False(list.UpdateInstallState("0021", "Print", false));
            Assert.True(list.UpdateInstallState("0021", "Presen", true));
            Assert.True(list.Packages["0021"].InstFeatures["presen"].Installed);
        }

        [Fact]
        public void InstallStatusChecks_ReadTheFeatures()
        {
            string path = WritePackages("Id=\"0021\" print=\"true\" presen=\"false\"", "Id=\"0022\" print=\"true\"");
            InstPackageList list = new InstPackageList();

            Assert.True(list.IsEqualInstallStatus(path, "0021", "presen", "false"));
            Assert.False(list.IsEqualInstallStatus(path, "0021", "print", "false"));
            Assert.True(new InstPackageList().IsEqualAllIdsInstallStatus(path, "print", "true"));
            Assert.False(list.IsEqualAllIdsInstallStatus("presen", "true"));
            Assert.False(list.IsAllSystemInstalled());
            list.UpdateInstallState("0022", "presen", true);
            Assert.True(list.IsAllSystemInstalled());
            Assert.True(list.IsInstalledFromId("0021"));
            Assert.False(list.IsInstalledFeatureFromId("0021", "presen"));
        }

        [Fact]
        public void GetYearFromId_PivotsTwoDigitYearsAt96()
        {
            InstPackageList list = Load("Id=\"1\" Nendo=\"96\"", "Id=\"2\" Nendo=\"95\"", "Id=\"3\" Nendo=\"H8\"");

            Assert.Equal(1996, list.GetYearFromId("1"));
            Assert.Equal(2095, list.GetYearFromId("2"));
            Assert.Equal(-1, list.GetYearFromId("3"));
            Assert.Equal(-1, list.GetYearFromId("4"));
        }

        [Fact]
        public void GetInstalledNewestIdInGroupId_TakesTheNewestInstalledYear()
        {
            InstPackageList list = Load("Id=\"1\" GroupId=\"G\" Nendo=\"20\" print=\"true\" presen=\"true\"",
                "Id=\"2\" GroupId=\"G\" Nendo=\"22\" print=\"true\"",
                "Id=\"3\" GroupId=\"G\" Nendo=\"24\" print=\"false\"",
                "Id=\"4\" GroupId=\"H\" Nendo=\"26\" print=\"true\"");

            Assert.Equal("2", list.GetInstalledNewestIdInGroupId("G"));
            Assert.Equal("1", list.GetInstalledNewestIdInGroupId("G", "presen"));
        }

        [Fact]
        public void AddUpdateVersion_WritesOnlyInstalledFeaturesAndNewerVersions()
        {
            string path = WritePackages("Id=\"0021\" MasterName=\"a\" asoldprint=\"false\" print=\"true\" presen=\"false\"",
                "Id=\"0022\" MasterName=\"b\" PrintUpdateVersion=\"3.0.0.0\" PresenUpdateVersion=\"1.0.0.0\" print=\"true\" presen=\"true\"",
                "Id=\"0023\" MasterName=\"c\" print=\"false\" presen=\"false\"");
            InstPackageXml xml = new InstPackageXml(path);

            var items = xml.GetItemsInfo();
            xml.AddUpdateVersion(items.Keys.ToDictionary(id => id, id => new UpdateVersion("2.0", "2.0")));

            Assert.Equal(new[] { 21, 22 }, items.Keys);
            Assert.Equal("b", items[22]);
            InstPackageList list = new InstPackageList();
            list.Load(path);
            Assert.Equal("2.0.0.0", list.Packages["0021"].PrintUpdateVersion.ToString());
            Assert.True(list.Packages["0021"].PresenUpdateVersion.IsZeroVersion());
            Assert.Equal("3.0.0.0", list.Packages["0022"].PrintUpdateVersion.ToString());
            Assert.Equal("2.0.0.0", list.Packages["0022"].PresenUpdateVersion.ToString());
        }
    }
}
