/*
 * Plain data holder that pairs a file extension with a description, an icon path and an executable
 * path; the one-argument constructor sets only the extension.
 */
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace SuperEncry
{
    public class FileTypeRegInfo
    {
        public string ExtendName;
        public string Description;
        public string IcoPath;
        public string ExePath;

        public FileTypeRegInfo()
        { }

        public FileTypeRegInfo(string extendName)
        {
            this.ExtendName = extendName;
        }
    }
}
