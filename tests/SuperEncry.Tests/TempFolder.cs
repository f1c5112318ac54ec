/*
 * Base class for tests that need scratch files. Each instance gets a fresh folder under the temp
 * path, created in the constructor and deleted with its contents in Dispose, which xUnit calls
 * after each test.
 */
using System;
using System.IO;

namespace SuperEncry.Tests
{
    /// <summary>
    /// Each test works in a temp folder of its own, removed afterwards.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "SuperEncryTests" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Root);
        }

        protected string MakeFile(string relativePath, string content)
        {
            string path = Path.Combine(Root, relativePath);
            // Creates missing parent folders so that nested paths such as folder/sub/b.txt can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
