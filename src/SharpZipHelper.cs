/*
 * Packs each file under a folder that matches the filter, subfolders included, into one zip
 * archive, and reports progress through two out values. Any failure is printed and becomes a false
 * result instead of an exception.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SuperEncry
{
    /// <summary>
    /// 用SharpZipLib把文件夹压缩成一个zip文件
    /// </summary>
    public static class SharpZipHelper
    {
        public static bool ZipFileMain(string sInputFolder, string sZipFilename, string filter, out long MaxProgressLength, out long CurrentProgress)
        {
            // These starting values stand only until the file search succeeds. After n files the
            // maximum is n and the current count is n + 1, so 2 files give 2 and 3.
            MaxProgressLength = 100;
            CurrentProgress = 1;
            try
            {
                string[] files = Directory.GetFiles(sInputFolder, filter, SearchOption.AllDirectories);
                MaxProgressLength = files.Length;
                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(sZipFilename)))
                {
                    foreach (string file in files)
                    {
                        // Entry names are relative and use '/' separators: with input C:\f, the
                        // file C:\f\sub\b.txt becomes sub/b.txt.
                        string entryName = file.Substring(sInputFolder.Length).TrimStart('\\', '/').Replace('\\', '/');
                        zipStream.PutNextEntry(new ZipEntry(entryName) { IsUnicodeText = true });
                        using (FileStream fs = File.OpenRead(file))
                        {
                            fs.CopyTo(zipStream);
                        }
                        CurrentProgress++;
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
