/*
 * Command-line front end for the Encry class, taking an input path, an output path and a key. An
 * input recognised as an encrypted file is decrypted; any other input is encrypted, as a folder
 * when it is a directory and as a single file otherwise. The progress values from each call are
 * received but never shown.
 */
using System;
using System.IO;
using SuperEncry;

namespace Example
{
    /// <summary>
    /// 示例: Example.exe 输入 输出 密钥
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe <input> <output> <key>");
                return;
            }
            // 完整路径: Mono的MONO_IOMAP只对完整路径映射'\\'
            args[0] = Path.GetFullPath(args[0]);
            args[1] = Path.GetFullPath(args[1]);
            long max, current;
            bool isFolder;
            // The recognition check runs first, so an input that is already encrypted is decrypted
            // and not encrypted a second time.
            if (Encry.CheckifSuperEncFileType(args[0], out isFolder))
            {
                string resultFileName;
                // As in the tests, args[1] serves as the output folder here, and resultFileName
                // reports the file written inside it.
                if (Encry.DecryptFile2(args[0], args[1], args[2], out resultFileName, out max, out current))
                {
                    Console.WriteLine("decrypted: " + resultFileName + (isFolder ? " (a zipped folder)" : ""));
                }
                else
                {
                    Console.WriteLine("not decrypted: the key is wrong or the file is damaged");
                }
            }
            else if (Directory.Exists(args[0]))
            {
                Encry.EncryptFolder(args[0], args[1], args[2], out max, out current);
                Console.WriteLine("encrypted folder " + args[0] + " to " + args[1]);
            }
            else
            {
                Encry.EncryptFile2(args[0], args[1], args[2], out max, out current);
                Console.WriteLine("encrypted file " + args[0] + " to " + args[1]);
            }
        }
    }
}
