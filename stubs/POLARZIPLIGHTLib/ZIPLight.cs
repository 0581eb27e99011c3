// Stand-in for the Polar ZIP Light component: the members the program calls,
// handing the zip work on to SharpZipLib.
using ICSharpCode.SharpZipLib.Zip;

namespace POLARZIPLIGHTLib
{
    public interface ZIPLight
    {
        string FilesToProcess { get; set; }
        string SourceDirectory { get; set; }
        string ExtractDirectory { get; set; }
        string ZipFileName { get; set; }
        string Password { get; set; }
        bool RecurseSubDirectories { get; set; }
        bool Overwrite { get; set; }
        void Add();
        void Extract();
    }

    public class ZIPLightClass : ZIPLight
    {
        public string FilesToProcess { get; set; }
        public string SourceDirectory { get; set; }
        public string ExtractDirectory { get; set; }
        public string ZipFileName { get; set; }
        public string Password { get; set; }
        public bool RecurseSubDirectories { get; set; }
        public bool Overwrite { get; set; }

        public void Add()
        {
            FastZip zip = new FastZip();
            zip.Password = Password;
            zip.CreateZip(ZipFileName, SourceDirectory, RecurseSubDirectories, FilesToProcess);
        }

        public void Extract()
        {
            FastZip zip = new FastZip();
            zip.Password = Password;
            zip.ExtractZip(ZipFileName, ExtractDirectory, Overwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never,
                null, FilesToProcess, null, false);
        }
    }
}
