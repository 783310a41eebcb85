/*
 * Tests FileUtility inside a random temp folder that is created for each test and deleted
 * recursively afterwards. MoveFile must refuse an existing target and leave both files intact.
 * CopyDirectory must copy a nested tree into an existing folder only when overwriting is asked
 * for.
 */
using System;
using System.IO;
using Xunit;

namespace LogGatherTool.Tests
{
    public class FileUtilityTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly FileUtility _fileUtility = new FileUtility();

        public FileUtilityTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void MoveFileRefusesAnExistingTarget()
        {
            string src = Path.Combine(_dir, "a.txt");
            string dst = Path.Combine(_dir, "b.txt");
            File.WriteAllText(src, "a");
            File.WriteAllText(dst, "b");

            Assert.False(_fileUtility.MoveFile(src, dst));
            Assert.Equal("a", File.ReadAllText(src));
            Assert.Equal("b", File.ReadAllText(dst));
        }

        [Fact]
        public void CopyDirectoryOverwritesAnExistingTargetOnlyWhenAsked()
        {
            string src = Path.Combine(_dir, "a");
            string dst = Path.Combine(_dir, "b");
            Directory.CreateDirectory(Path.Combine(src, "sub", "deep"));
            File.WriteAllText(Path.Combine(src, "sub", "deep", "f.txt"), "f");
            File.WriteAllText(Path.Combine(src, "top.txt"), "top");
            Directory.CreateDirectory(dst);

            // With overwrite off, an existing target makes the call fail before anything is
            // copied, so the target stays empty and holds not even the top-level file.
            Assert.False(_fileUtility.CopyDirectory(src, dst, false));
            Assert.Empty(Directory.GetFileSystemEntries(dst));

            // The same call with overwrite on copies the whole tree, including the two-level
            // subfolder.
            Assert.True(_fileUtility.CopyDirectory(src, dst, true));
            Assert.Equal("f", File.ReadAllText(Path.Combine(dst, "sub", "deep", "f.txt")));
            Assert.Equal("top", File.ReadAllText(Path.Combine(dst, "top.txt")));
        }
    }
}
