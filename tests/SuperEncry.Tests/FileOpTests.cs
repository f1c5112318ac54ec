/*
 * Checks the FileOp helpers in a scratch folder. Copies must leave the source and fill the
 * destination, moves and deletes must remove the source, and failing directory operations must
 * throw rather than fail quietly. The destinations given to the file operations are folders that
 * receive a file of the same name.
 */
using System.IO;
using Xunit;

namespace SuperEncry.Tests
{
    public class FileOpTests : TempFolder
    {
        /// <summary>
        /// These receive the progress out values, which no test asserts.
        /// </summary>
        long current, total;

        [Fact]
        public void CopyFileAndCopyDirLeaveTheSourceAndFillTheDestination()
        {
            string file = MakeFile("src/a.txt", "a");
            MakeFile("src/sub/b.txt", "b");

            FileOp.CopyFile(file, Path.Combine(Root, "files"), out current, out total);
            // The copy folder does not exist beforehand, so CopyDir is expected to create it along
            // with its sub folder.
            FileOp.CopyDir(Path.Combine(Root, "src"), Path.Combine(Root, "copy"), out current, out total);

            Assert.Equal("a", File.ReadAllText(Path.Combine(Root, "files", "a.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(Root, "copy", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(Root, "copy", "sub", "b.txt")));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void MoveFileMovesAndDeleteFileAndDeleteDirRemove()
        {
            string moved = MakeFile("a.txt", "a");
            string deleted = MakeFile("b.txt", "b");
            MakeFile("gone/sub/c.txt", "c");

            FileOp.MoveFile(moved, Path.Combine(Root, "dest"), out current, out total);
            FileOp.DeleteFile(deleted, out current, out total);
            FileOp.DeleteDir(Path.Combine(Root, "gone"), out current, out total);

            Assert.False(File.Exists(moved));
            Assert.Equal("a", File.ReadAllText(Path.Combine(Root, "dest", "a.txt")));
            Assert.False(File.Exists(deleted));
            Assert.False(Directory.Exists(Path.Combine(Root, "gone")));
        }

        [Fact]
        public void MoveDirMovesFilesOfSubfoldersToo()
        {
            string a = MakeFile("src/a.txt", "a");
            string b = MakeFile("src/sub/b.txt", "b");

            FileOp.MoveDir(Path.Combine(Root, "src"), Path.Combine(Root, "dest"), out current, out total);

            Assert.Equal("a", File.ReadAllText(Path.Combine(Root, "dest", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(Root, "dest", "sub", "b.txt")));
            Assert.False(File.Exists(a));
            Assert.False(File.Exists(b));
        }

        [Fact]
        public void CopyDirAndMoveDirTellTheCallerWhenTheyFail()
        {
            MakeFile("src/a.txt", "new");
            MakeFile("dest/a.txt", "old");

            // ThrowsAny also accepts subclasses such as DirectoryNotFoundException, which a
            // missing source may raise.
            Assert.ThrowsAny<IOException>(() => FileOp.CopyDir(Path.Combine(Root, "missing"), Path.Combine(Root, "copy"), out current, out total));
            // The destination already holds a.txt, so the move is expected to throw, and the next
            // assertion checks that the old file was not overwritten.
            Assert.ThrowsAny<IOException>(() => FileOp.MoveDir(Path.Combine(Root, "src"), Path.Combine(Root, "dest"), out current, out total));
            Assert.Equal("old", File.ReadAllText(Path.Combine(Root, "dest", "a.txt")));
        }
    }
}
