/*
 * Round-trip tests for Encry. Files and folders are encrypted into a scratch folder, recognised
 * with CheckifSuperEncFileType, then decrypted with DecryptFile2 into an output folder. The tests
 * also pin down how names are handled: non-ASCII names survive, a second copy gets a number, an
 * existing output is kept, and a stored name with folder parts still lands inside the output
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace SuperEncry.Tests
{
    public class EncryTests : TempFolder
    {
        /// <summary>
        /// These receive the progress out values, which no test checks.
        /// </summary>
        long max, current;

        /// <summary>
        /// Writes the content under the given name, then encrypts it to file.enc in the scratch
        /// folder; decryption is expected to restore that name.
        /// </summary>
        string EncryptedFile(string name, byte[] content, string key)
        {
            string input = Path.Combine(Root, name);
            File.WriteAllBytes(input, content);
            string encrypted = Path.Combine(Root, "file.enc");
            Encry.EncryptFile2(input, encrypted, key, out max, out current);
            return encrypted;
        }

        [Fact]
        public void EncryptedFileIsRecognisedAndDecryptsToItsNameAndBytes()
        {
            // Each value wraps at a byte, so i = 37 gives 259, stored as 3. Because 7 is odd, all
            // 256 byte values appear, not only text.
            byte[] content = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();
            string encrypted = EncryptedFile("测试文件.bin", content, "secret123");
            bool isFolder;

            Assert.True(Encry.CheckifSuperEncFileType(encrypted, out isFolder));
            Assert.False(isFolder);
            string outDir = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
            string resultFileName;
            Assert.True(Encry.DecryptFile2(encrypted, outDir, "secret123", out resultFileName, out max, out current));
            Assert.EndsWith("\\测试文件.bin", resultFileName);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(outDir, "测试文件.bin")));
        }

        [Fact]
        public void DecryptFile2FailsOnWrongKeyAndNumbersASecondCopy()
        {
            string encrypted = EncryptedFile("note.txt", new byte[] { 1, 2, 3 }, "rightkey");
            string badDir = Directory.CreateDirectory(Path.Combine(Root, "bad")).FullName;
            string outDir = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
            string resultFileName;

            // The wrong-key attempt writes to its own folder, so nothing it leaves behind can
            // shift the numbering checked in outDir.
            Assert.False(Encry.DecryptFile2(encrypted, badDir, "wrongkey", out resultFileName, out max, out current));
            Assert.True(Encry.DecryptFile2(encrypted, outDir, "rightkey", out resultFileName, out max, out current));
            // The second decryption into the same folder finds note.txt taken and is expected to
            // write note(1).txt.
            Assert.True(Encry.DecryptFile2(encrypted, outDir, "rightkey", out resultFileName, out max, out current));
            Assert.EndsWith("\\note(1).txt", resultFileName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(outDir, "note(1).txt")));
        }

        [Fact]
        public void DecryptFile2WritesANameWithFolderPartsInsideTheOutputFolder()
        {
            byte[] encrypted = File.ReadAllBytes(EncryptedFile("note.txt", new byte[] { 1, 2, 3 }, "key"));
            // Builds a replacement header that holds the name ..\note.txt in Base64, keeping the
            // other literal fields as written.
            byte[] head = Encoding.ASCII.GetBytes("SuperBegin:1:0:" + Convert.ToBase64String(Encoding.ASCII.GetBytes(@"..\note.txt")) + ":SuperEncEnd:");
            string renamed = Path.Combine(Root, "renamed.enc");
            // The layout relied on is a 4-byte length, a header of that length, then the payload.
            // Skipping 4 plus the old length keeps the old payload, so only the stored name
            // changes.
            File.WriteAllBytes(renamed, Encry.intToByte(head.Length).Concat(head).Concat(encrypted.Skip(4 + Encry.bytesToInt(encrypted))).ToArray());
            string outDir = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
            string resultFileName;

            Assert.True(Encry.DecryptFile2(renamed, outDir, "key", out resultFileName, out max, out current));
            // The parent-folder part is expected to be dropped, which leaves note.txt inside
            // outDir.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(outDir, "note.txt")));
        }

        [Fact]
        public void PlainOrMissingFileIsNotRecognised()
        {
            bool isFolder;
            Assert.False(Encry.CheckifSuperEncFileType(MakeFile("plain.txt", "hi"), out isFolder));
            Assert.False(Encry.CheckifSuperEncFileType(Path.Combine(Root, "missing.enc"), out isFolder));
        }

        [Fact]
        public void EncryptedFolderDecryptsToAZipOfItsFiles()
        {
            MakeFile("folder/a.txt", "top");
            MakeFile("folder/sub/b.txt", "below");
            string encrypted = Path.Combine(Root, "folder.enc");
            Encry.EncryptFolder(Path.Combine(Root, "folder"), encrypted, "key", out max, out current);
            bool isFolder;

            Assert.True(Encry.CheckifSuperEncFileType(encrypted, out isFolder));
            Assert.True(isFolder);
            // No tempZF*.dat file is expected to remain beside the encrypted output once
            // EncryptFolder returns.
            Assert.Empty(Directory.GetFiles(Root, "tempZF*.dat"));
            string outDir = Directory.CreateDirectory(Path.Combine(Root, "out")).FullName;
            string resultFileName;
            Assert.True(Encry.DecryptFile2(encrypted, outDir, "key", out resultFileName, out max, out current));
            // A decrypted folder comes back as a zip named after the folder with a .dat extension,
            // and its entries are relative with '/' separators.
            using (ZipFile zip = new ZipFile(Path.Combine(outDir, "folder.dat")))
            {
                Assert.Equal(new[] { "a.txt", "sub/b.txt" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                using (StreamReader reader = new StreamReader(zip.GetInputStream(zip.GetEntry("sub/b.txt"))))
                {
                    Assert.Equal("below", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void EncryptFolderNumbersAnExistingOutputAndSkipsAMissingFolder()
        {
            MakeFile("folder/a.txt", "top");
            string existing = MakeFile("folder.enc", "keep");
            string bare = MakeFile("folderenc", "keep");

            // folder.enc already exists, so the output is expected as folder(1).enc; for
            // folderenc, which has no extension, the number goes at the end.
            Encry.EncryptFolder(Path.Combine(Root, "folder"), existing, "key", out max, out current);
            Encry.EncryptFolder(Path.Combine(Root, "folder"), bare, "key", out max, out current);
            // A missing source folder is expected to produce no output and not to throw.
            Encry.EncryptFolder(Path.Combine(Root, "nothere"), Path.Combine(Root, "nothere.enc"), "key", out max, out current);

            Assert.Equal("keep", File.ReadAllText(existing));
            bool isFolder;
            Assert.True(Encry.CheckifSuperEncFileType(Path.Combine(Root, "folder(1).enc"), out isFolder));
            Assert.True(Encry.CheckifSuperEncFileType(Path.Combine(Root, "folderenc(1)"), out isFolder));
            Assert.False(File.Exists(Path.Combine(Root, "nothere.enc")));
        }
    }
}
