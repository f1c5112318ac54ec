/*
 * Encrypts a single file, or a folder first zipped to a temporary archive, into a DES container,
 * and decrypts such a container back into a file. Each container written here starts with a 4-byte
 * little-endian length from intToByte. That many ASCII header bytes follow, holding a kind flag (0
 * file, 1 folder) and the Base64 of the GB2312-encoded original name, and then the ciphertext.
 * CheckifSuperEncFileType and DecryptFile2 read that prefix back with bytesToInt and split the
 * header on ':'. The three cryptographic methods turn the key string into the same 8 bytes, used
 * as both key and IV, and stream data in 16 KB chunks while calling Application.DoEvents.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

using System.Security.Cryptography;

namespace SuperEncry
{
    /// <summary>
    /// 文件加密
    /// </summary>
    public class Encry
    {
        /// <summary>
        /// Header prefix for a single-file container; its third ':'-separated field, 0, is what
        /// CheckifSuperEncFileType reads as not a folder.
        /// </summary>
        private static readonly string sFileHeadStart = "SuperBegin:1:0:";
        /// <summary>
        /// Splits i into four bytes, least significant first. Example: 300 (0x12C) gives {44, 1, 0,
        /// 0}. Negative values keep their two's-complement bits, so bytesToInt restores them.
        /// </summary>
        public static byte[] intToByte(int i)
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)(0xff & i);
            bytes[1] = (byte)((0xff00 & i) >> 8);
            bytes[2] = (byte)((0xff0000 & i) >> 16);
            bytes[3] = (byte)((0xff000000 & i) >> 24);
            return bytes;
        }

        /// <summary>
        /// Rebuilds an int from the first four bytes, least significant first, undoing intToByte:
        /// {44, 1, 0, 0} gives 300. The array must hold at least four bytes or indexing throws.
        /// </summary>
        public static int bytesToInt(byte[] bytes)
        {
            int value = bytes[0] & 0xFF;
            value |= ((bytes[1] << 8) & 0xFF00);
            value |= ((bytes[2] << 16) & 0xFF0000);
            // The top byte is combined as a long because 0xFF000000 is unsigned. The unchecked
            // cast back to int restores a set sign bit, so {0, 0, 0, 0x80} yields int.MinValue.
            value = (int)(value | ((bytes[3] << 24) & 0xFF000000));
            return value;
        }


        /// <summary>
        /// Header prefix for a zipped-folder container; its third field is 1.
        /// </summary>
        private static readonly string sFolderHeadStart = "SuperBegin:1:1:";

        /// <summary>
        /// Returns true when the file opens and its header starts with "SuperBegin". Only the
        /// length prefix and the header are read, never the ciphertext. Any exception, such as a
        /// missing file, an impossible length prefix or a header with fewer than three fields,
        /// makes it return false.
        /// </summary>
        public static bool CheckifSuperEncFileType(string sInputFilename, out bool isFolder)
        {
            FileStream fs = null;
            isFolder = false;
            try
            {
                fs = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);

                byte[] headlength = new byte[4];
                fs.Read(headlength, 0, 4);
                int intheadlength = bytesToInt(headlength);
                byte[] head = new byte[intheadlength];
                fs.Read(head, 0, intheadlength);

                string strhead = System.Text.Encoding.ASCII.GetString(head, 0, head.Length);

                string[] heads = strhead.Split(':');
                if (heads.Length > 0 && strhead.StartsWith("SuperBegin"))
                {
                    // Only an exact "0" means a single file; any other value, including the "1"
                    // written by EncryptFolder, counts as a folder.
                    if (heads[2] == "0")
                    {
                        isFolder = false;
                    }
                    else
                    {
                        isFolder = true;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception) 
            {
                if (null != fs)
                {
                    fs.Close();
                }
                return false;
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 加密单个文件
        /// </summary>
        /// <param name="sInputFilename"></param>
        /// <param name="sOutputFilename"></param>
        /// <param name="key"></param>
        /// <param name="MaxProgressLength"></param>
        /// <param name="CurrentProgress"></param>
        public static void EncryptFile2(string sInputFilename, string sOutputFilename, string key, out long MaxProgressLength, out long CurrentProgress)
        {
            // Initial values seen by the caller until the input length is known.
            MaxProgressLength = 100;
            CurrentProgress = 1;
            try
            {
                //Input and Output Files
                FileStream fsInputFile = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);
                // OpenOrCreate followed by SetLength(0) truncates an existing output, so bytes
                // from a longer earlier file cannot trail the new ciphertext.
                FileStream fsEncryptedFile = new FileStream(sOutputFilename, FileMode.OpenOrCreate, FileAccess.Write);
                fsEncryptedFile.SetLength(0);

                int BUFFER_SIZE = 16384;

                //Buffer used to read and write data from and to the streams.
                byte[] bin = new byte[BUFFER_SIZE];

                long position = 0;
                long length = fsInputFile.Length;
                // Progress is measured in plaintext bytes. Because the out parameters alias the
                // caller's variables, a caller that passes fields can watch them advance while
                // DoEvents runs its UI events.
                MaxProgressLength = length;
                // A file smaller than one buffer of 16384 bytes, e.g. 5000 bytes, is reported
                // complete before its single read.
                if (length<BUFFER_SIZE)
                {
                    CurrentProgress = length;
                }
                DESCryptoServiceProvider objDesProvider = new DESCryptoServiceProvider();
                // Key derivation shared by all three methods takes the first 8 characters or pads
                // the key with '1' to 8. For example, "abc" becomes "abc11111" and an empty key
                // becomes "11111111". Keys that share their first 8 characters therefore produce
                // the same bytes.
                string pwd = "";
                if (key.Length >= 8)
                    pwd = key.Substring(0, 8);
                else
                {
                    pwd = key.PadRight(8, '1');
                }

                //获取文件名
                FileInfo fi = new FileInfo(sInputFilename);
                // The name is stored as Base64 of its GB2312 bytes, so the header stays ASCII and
                // contains no ':', which keeps the Split in DecryptFile2 aligned. Only the file
                // name is kept, not its folder.
                string fileName = Convert.ToBase64String(System.Text.Encoding.GetEncoding("GB2312").GetBytes(fi.Name));

                //文件名信息文件头
                string heads = sFileHeadStart + fileName + sHeadEnd;
                // Header layout is SuperBegin:1:0:<base64>:SuperEncEnd:, so after splitting on ':'
                // the name is heads[3].
                byte[] head = System.Text.Encoding.ASCII.GetBytes(heads);
                byte[] headlength = intToByte(head.Length);

                // The 4-byte length goes first so a reader knows how many header bytes to take
                // before the ciphertext begins.
                fsEncryptedFile.Write(headlength, 0, 4);
                fsEncryptedFile.Write(head, 0, head.Length);


                // ASCII encoding turns any non-ASCII key character into '?'. The same 8 bytes
                // serve as key and IV, and DecryptFile2 must derive them identically.
                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(pwd);
                byte[] iv = System.Text.Encoding.ASCII.GetBytes(pwd);
                // The default DES settings are CBC with PKCS7 padding. The ciphertext after the
                // header is therefore the plaintext length rounded up to the next multiple of 8,
                // always adding at least one byte: 20 bytes become 24, and 16 become 24.
                CryptoStream encStream = new CryptoStream(fsEncryptedFile, objDesProvider.CreateEncryptor(keyBytes, iv), CryptoStreamMode.Write);

                #region //Write the byte array into the output/encrypted file.
                while (position < length)
                {
                    // Read may return fewer bytes than requested, so only readSize bytes are
                    // encrypted and counted.
                    int readSize = fsInputFile.Read(bin, 0, BUFFER_SIZE);
                    encStream.Write(bin, 0, readSize);
                    position += readSize;
                    CurrentProgress = position;
                    // Lets the UI message loop run between chunks, because this loop runs on the
                    // caller's thread.
                    Application.DoEvents();
                }
                #endregion
                try
                {
                    if (null != encStream)
                    {
                        // Closing the CryptoStream writes the final padded block; without it the
                        // output would be cut short and could not be decrypted.
                        encStream.Close();
                    }
                }
                finally
                {
                    if (null != fsEncryptedFile)
                    {
                        fsEncryptedFile.Close();
                    }

                    if (null != fsInputFile)
                    {
                        fsInputFile.Close();
                    }

                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                // Each handler logs to the console and rethrows the original exception, leaving
                // reporting to the caller.
                Console.WriteLine(e);
                throw;
            }
            catch (System.IO.IOException e)
            {
                Console.WriteLine(e);
                throw;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Header terminator; splitting on ':' makes it the fifth field.
        /// </summary>
        private static readonly string sHeadEnd = ":SuperEncEnd:";
        /// <summary>
        /// 文件夹加密.
        /// </summary>
        /// <param name="sInputFolder"></param>
        /// <param name="sOutputFilename"></param>
        /// <param name="key"></param>
        /// <param name="MaxProgressLength"></param>
        /// <param name="CurrentProgress"></param>
        public static void EncryptFolder(string sInputFolder, string sOutputFilename, string key, out long MaxProgressLength, out long CurrentProgress)
        {
            // Zips the folder to a temporary file, encrypts that archive as EncryptFile2 does but
            // with the folder header, then deletes the archive. The progress values first track
            // the zip step, then switch to the archive's byte count.
            MaxProgressLength = 100;
            CurrentProgress = 1;
            #region 判断输出文件名是否存在
            int copyNumber = 1;
            string appendStr = sOutputFilename;
            // Never overwrites an existing file. If out.enc exists it tries out(1).enc, then
            // out(2).enc, always rebuilding from the original name so suffixes do not pile up.
            while (File.Exists(appendStr))
            {
                FileInfo fi = new FileInfo(appendStr);
                appendStr = sOutputFilename.Substring(0, sOutputFilename.Length - fi.Extension.Length) + "(" + copyNumber++ + ")" + fi.Extension;
            }


            sOutputFilename = appendStr;
            #endregion
            #region 先生成一个源文件的压缩文件,加密那个压缩文件，解密时，解压后删除.
            // The temporary archive sits beside the output, and Environment.TickCount makes its
            // name differ between runs.
            string tempFilename = Path.GetDirectoryName(sOutputFilename) + @"\tempZF" + Environment.TickCount + ".dat";

            try
            {
                // The progress out parameters are passed through, so the zipping step drives them
                // first.
                bool bOk = SharpZipHelper.ZipFileMain(sInputFolder, tempFilename, "*.*", out MaxProgressLength, out CurrentProgress);

                // When zipping reports failure, the method returns without writing output and
                // without throwing.
                if (!bOk)
                {

                    return;
                }

                //Input and Output Files
                FileStream fsInputFile = new FileStream(tempFilename, FileMode.Open, FileAccess.Read);
                FileStream fsEncryptedFile = new FileStream(sOutputFilename, FileMode.OpenOrCreate, FileAccess.Write);
                fsEncryptedFile.SetLength(0);

                int BUFFER_SIZE = 16384;

                //Buffer used to read and write data from and to the streams.
                byte[] bin = new byte[BUFFER_SIZE];

                long position = 0;
                long length = fsInputFile.Length;
                // From here progress counts archive bytes, replacing the values left by the zip
                // step.
                MaxProgressLength = length;
                if (length < BUFFER_SIZE)
                {
                    CurrentProgress = length;
                }



                DESCryptoServiceProvider objDesProvider = new DESCryptoServiceProvider();
                string pwd = "";
                if (key.Length >= 8)
                    pwd = key.Substring(0, 8);
                else
                {
                    pwd = key.PadRight(8, '1');
                }

                //获取文件名
                FileInfo fi = new FileInfo(sInputFolder);
                // FileInfo on a folder path yields its last segment, e.g. C:\data\photos gives
                // photos, and that name goes into the header.
                string fileName = Convert.ToBase64String(System.Text.Encoding.GetEncoding("GB2312").GetBytes(fi.Name));

                //文件名信息文件头
                string heads = sFolderHeadStart + fileName + sHeadEnd;
                byte[] head = System.Text.Encoding.ASCII.GetBytes(heads);
                byte[] headlength = intToByte(head.Length);

                fsEncryptedFile.Write(headlength, 0, 4);
                fsEncryptedFile.Write(head, 0, head.Length);


                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(pwd);
                byte[] iv = System.Text.Encoding.ASCII.GetBytes(pwd);
                CryptoStream encStream = new CryptoStream(fsEncryptedFile, objDesProvider.CreateEncryptor(keyBytes, iv), CryptoStreamMode.Write);

                #region //Write the byte array into the output/encrypted file.

                while (position < length)
                {
                    int readSize = fsInputFile.Read(bin, 0, BUFFER_SIZE);
                    encStream.Write(bin, 0, readSize);
                    position += readSize;
                    CurrentProgress = position;
                    Application.DoEvents();
                }
                #endregion
                // The CryptoStream is closed first so the final block is flushed before the file
                // closes.
                encStream.Close();
                fsEncryptedFile.Close();
                fsInputFile.Close();

            }
            catch (System.UnauthorizedAccessException e)
            {
                Console.WriteLine(e);
                throw;
            }
            catch (System.IO.IOException e)
            {
                Console.WriteLine(e);
                throw;
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e);
                throw;
            }



            try
            {
                // Removes the intermediate archive once encryption completes; a failed delete is
                // ignored.
                File.Delete(tempFilename);
            }
            catch
            {
            }
            #endregion
        }

        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="sInputFilename"></param>
        /// <param name="sOutputFileFolder"></param>
        /// <param name="key"></param>
        /// <param name="resultFileName"></param>
        /// <param name="MaxProgressLength"></param>
        /// <param name="CurrentProgress"></param>
        /// <returns></returns>
        public static bool DecryptFile2(string sInputFilename, string sOutputFileFolder, string key, out string resultFileName, out long MaxProgressLength, out long CurrentProgress)
        {
            // On success returns true, with the written path in resultFileName. A wrong key
            // detected at the final block, an unreadable header or an I/O failure returns false.
            // Exceptions are logged or swallowed rather than thrown.
            MaxProgressLength = 100;
            CurrentProgress = 1;
            resultFileName = "";
            try
            {

                string pwd = "";
                if (key.Length >= 8)
                    pwd = key.Substring(0, 8);
                else
                {
                    pwd = key.PadRight(8, '1');
                }
                DESCryptoServiceProvider objDesProvider = new DESCryptoServiceProvider();
                // These must match the key and IV that EncryptFile2 and EncryptFolder derive from
                // the same key string.
                objDesProvider.Key = System.Text.Encoding.ASCII.GetBytes(pwd);
                objDesProvider.IV = System.Text.Encoding.ASCII.GetBytes(pwd);

                FileStream fsInputFile = new FileStream(sInputFilename, FileMode.Open, FileAccess.Read);

                int BUFFER_SIZE = 16384;

                //Buffers used to read and write data to the streams.
                byte[] bin = new byte[BUFFER_SIZE];
                #region 取出文件头
                byte[] headlength = new byte[4];
                fsInputFile.Read(headlength, 0, 4);
                int intheadlength = bytesToInt(headlength);
                byte[] head = new byte[intheadlength];
                // After this read the stream sits at the first ciphertext byte, where the
                // decryption loop starts.
                fsInputFile.Read(head, 0, intheadlength);

                string strhead = System.Text.Encoding.ASCII.GetString(head, 0, head.Length);
                string[] heads = strhead.Split(':');
                // heads[3] is the Base64 name. A header without it, or with invalid Base64,
                // throws, and the outer catch returns false.
                byte[] fileName = Convert.FromBase64String(heads[3]);
                #endregion
                // Path.GetFileName keeps only the last segment of the decoded name, so a stored
                // name with directory parts still lands in sOutputFileFolder.
                string originalFileName = Path.GetFileName(System.Text.Encoding.GetEncoding("GB2312").GetString(fileName));

                // The output path is built by concatenation, so the folder needs a trailing
                // backslash.
                if (!sOutputFileFolder.EndsWith(@"\"))
                {
                    sOutputFileFolder = sOutputFileFolder + @"\";
                }

                #region 确定输出文件名
                resultFileName = sOutputFileFolder + originalFileName;
                int copyNumber = 1;
                string ext = Path.GetExtension(resultFileName);
                // A name without an extension gets .dat, e.g. notes becomes notes.dat. A folder
                // container therefore decrypts to its zip archive under the folder's name plus
                // .dat.
                if (string.IsNullOrEmpty(ext))
                {
                    resultFileName = resultFileName + ".dat";
                }
                #region 取字段位置
                string appendStr = resultFileName;
                // Uses the same numbering as EncryptFolder: if report.txt is taken it gives
                // report(1).txt, then report(2).txt.
                while (File.Exists(appendStr))
                {
                    FileInfo fi = new FileInfo(appendStr);
                    appendStr = resultFileName.Substring(0, resultFileName.Length - fi.Extension.Length) + "(" + copyNumber++ + ")" + fi.Extension;
                }
                resultFileName = appendStr;
                #endregion
                #endregion
                //File objets
                FileStream fsDecryptedFile = new FileStream(resultFileName, FileMode.Create, FileAccess.Write);

                //File decryption.
                ICryptoTransform icrypt = objDesProvider.CreateDecryptor();
                // Decryption runs in Write mode: ciphertext is pushed in and plaintext flows
                // straight into the output file.
                CryptoStream csCryptoStream = new CryptoStream(fsDecryptedFile, icrypt, CryptoStreamMode.Write);
                try
                {
                    // Counting starts after the header, so progress runs from the header size up
                    // to the file length.
                    long position = fsInputFile.Position;
                    long length = fsInputFile.Length;
                    MaxProgressLength = length;
                    if (length < BUFFER_SIZE)
                    {
                        CurrentProgress = MaxProgressLength;
                    }
                    while (position < length)
                    {
                        int readSize = fsInputFile.Read(bin, 0, BUFFER_SIZE);
                        csCryptoStream.Write(bin, 0, readSize);
                        position += readSize;
                        CurrentProgress = position;

                        Application.DoEvents();
                    }
                    if (null != csCryptoStream)
                    {
                        try
                        {
                            // Close decrypts the last block and strips the padding. A wrong key
                            // usually fails here with a padding error, and the partial output is
                            // then deleted before returning false.
                            csCryptoStream.Close();
                        }
                        catch
                        {
                            fsDecryptedFile.Close();
                            File.Delete(resultFileName);
                            return false;
                        }
                    }
                }
                catch (System.Exception)
                {
                    
                    // An error in the chunk loop returns false, while the finally block still
                    // closes both files.
                    return false;
                }
                finally
                {
                    // Close errors are swallowed so a failure on one stream does not stop the
                    // other from closing.
                    if (null != fsDecryptedFile)
                    {
                        try
                        {
                            fsDecryptedFile.Close();
                        }
                        catch
                        {
                        }
                    }

                    if (null != fsInputFile)
                    {
                        try
                        {
                            fsInputFile.Close();
                        }
                        catch
                        {
                        }
                    }
                }


                return true;
            }
            catch (System.Exception e)
            {
                // Failures before the inner try, such as a missing input or a malformed header,
                // are logged and reported as false.
                Console.WriteLine(e);
                return false;
            }
        }

    }
}
