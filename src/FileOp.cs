/*
 * Copies, moves and deletes files and directory trees through System.IO, with the same progress
 * out parameters as the encryption methods. The progress values are fixed markers (1, 10, 30, 100
 * out of 100) rather than byte counts. The directory methods pass these values down their
 * recursion, so the caller sees whatever the last file set. Destination paths are treated as
 * folders: a missing trailing separator is added and the folder is created before use. Exceptions
 * are rethrown unchanged.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SuperEncry
{
    /// <summary>
    /// 这是一个支持对文件和文件夹进行基础操作(复制，移动，删除)的类。
    /// </summary>
    public class FileOp
    {
        /// <summary>
        /// Copies the contents of srcPath into desPath recursively, overwriting files with the same
        /// name. Subdirectories recurse into desPath plus their name, so src\a\b.txt lands at
        /// des\a\b.txt. An empty desPath throws IndexOutOfRangeException at the separator check.
        /// </summary>
        public static void CopyDir(string srcPath, string desPath, out long CurrentProgress, out long TotalProgressLength)
        {
            CurrentProgress = 1;
            TotalProgressLength = 100;
            try
            {
                if (desPath[desPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    desPath += Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(desPath))
                {
                    Directory.CreateDirectory(desPath);
                }


                // Files and subdirectories come back together, and Directory.Exists tells them
                // apart.
                string[] fileList = Directory.GetFileSystemEntries(srcPath);
                foreach (string file in fileList)
                {
                    if (Directory.Exists(file))
                    {
                        CopyDir(file, desPath + Path.GetFileName(file), out CurrentProgress, out TotalProgressLength);
                    }
                    else
                    {
                        CurrentProgress = 10;
                        File.Copy(file, desPath + Path.GetFileName(file), true);
                        CurrentProgress = 100;
                        TotalProgressLength = 100;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies one file into the folder desPath under its own name, overwriting any existing
        /// copy; desPath is always taken as a folder, never as the target file name.
        /// </summary>
        public static void CopyFile(string srcPath, string desPath, out long CurrentProgress, out long TotalProgressLength)
        {
            CurrentProgress = 1;
            TotalProgressLength = 100;
            try
            {
                CurrentProgress = 10;

                if (desPath[desPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    desPath += Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(desPath))
                {
                    Directory.CreateDirectory(desPath);
                }
                CurrentProgress = 30;
                File.Copy(srcPath, desPath + Path.GetFileName(srcPath), true);
                CurrentProgress = 100;
                TotalProgressLength = 100;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Moves one file into the folder desPath under its own name; File.Move throws if a file
        /// with that name already exists there.
        /// </summary>
        public static void MoveFile(string srcPath, string desPath, out long CurrentProgress, out long TotalProgressLength)
        {
            CurrentProgress = 1;
            TotalProgressLength = 100;
            try
            {
                CurrentProgress = 10;
                if (desPath[desPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    desPath += Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(desPath))
                {
                    Directory.CreateDirectory(desPath);
                }
                CurrentProgress = 30;
                File.Move(srcPath, desPath + Path.GetFileName(srcPath));
                CurrentProgress = 100;
                TotalProgressLength = 100;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Moves every file of srcPath into the same layout under desPath, one file at a time. The
        /// source folders are not removed, so emptied directories remain afterwards.
        /// </summary>
        public static void MoveDir(string srcPath, string desPath, out long CurrentProgress, out long TotalProgressLength)
        {
            CurrentProgress = 1;
            TotalProgressLength = 100;
            try
            {
                if (desPath[desPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    desPath += Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(desPath))
                {
                    Directory.CreateDirectory(desPath);
                }


                string[] fileList = Directory.GetFileSystemEntries(srcPath);
                foreach (string file in fileList)
                {
                    if (Directory.Exists(file))
                    {
                        MoveDir(file, desPath + Path.GetFileName(file), out CurrentProgress, out TotalProgressLength);
                    }
                    else
                    {
                        CurrentProgress = 10;
                        File.Move(file, desPath + Path.GetFileName(file));
                        CurrentProgress = 100;
                        TotalProgressLength = 100;
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// File.Delete does not throw when the file is absent, so deleting a missing file succeeds
        /// silently.
        /// </summary>
        public static void DeleteFile(string srcPath, out long CurrentProgress, out long TotalProgressLength)
        {
            CurrentProgress = 1;
            TotalProgressLength = 100;
            try
            {
                CurrentProgress = 10;
                CurrentProgress = 30;
                File.Delete(srcPath);
                CurrentProgress = 100;
                TotalProgressLength = 100;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes srcPath together with all of its contents; a missing folder throws
        /// DirectoryNotFoundException.
        /// </summary>
        public static void DeleteDir(string srcPath, out long CurrentProgress, out long TotalProgressLength)
        {
            CurrentProgress = 1;
            TotalProgressLength = 100;
            try
            {
                CurrentProgress = 10;
                CurrentProgress = 30;
                Directory.Delete(srcPath, true);
                CurrentProgress = 100;
                TotalProgressLength = 100;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

    }
}
