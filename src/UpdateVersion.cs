/*
 * Holds the print and presen update versions for one package, parsed from strings, with a test for
 * both being zero.
 */
namespace StdbUpdateUsingCabs
{
    public class UpdateVersion
    {
        public VersionAttr printUpdateVer = new VersionAttr();
        public VersionAttr presenUpdateVer = new VersionAttr();

        public UpdateVersion(string PrintVersion = null, string PresenVersion = null)
        {
            // An exception from Parse leaves that field at its default new VersionAttr(), so a bad
            // string for one version does not stop the other.
            try{ this.printUpdateVer = VersionAttr.Parse(PrintVersion);}
            catch{}
            try{ this.presenUpdateVer = VersionAttr.Parse(PresenVersion);}
            catch{}
        }

        public UpdateVersion(UpdateVersion that)
        {
            this.printUpdateVer = that.printUpdateVer;
            this.presenUpdateVer = that.presenUpdateVer;
        }

        /// <summary>
        /// True only when both versions report zero.
        /// </summary>
        public bool IsAllZeroVersion()
        {
            return printUpdateVer.IsZeroVersion() && presenUpdateVer.IsZeroVersion();
        }
    }
}
