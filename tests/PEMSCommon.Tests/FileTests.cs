/*
 * Tests for the file-system helpers in ComHelper, DirFileHelper and FileHelper, working inside a
 * temporary TestDir. It also holds pure path checks and checks of DirHelper's parsing of
 * Windows-style paths, which touch no files.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PEMSCommon.Tests
{
    public class FileTests
    {
        [Fact]
        public void FoldersAreListedCopiedMovedAndDeleted()
        {
            using (var dir = new TestDir())
            {
                dir.File("a/one.txt", "1");
                dir.File("a/sub/two.txt", "2");
                dir.File("a/sub/three.log", "3");
                string a = Path.Combine(dir.Path, "a");

                // Recursive listing returns full paths, so the test takes the file names and sorts
                // them before comparing; files in sub are included.
                Assert.Equal(new[] { "one.txt", "three.log", "two.txt" }, ComHelper.GetAllFilesByFolder(a, true).Cast<string>().Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(new[] { "one.txt", "two.txt" }, ComHelper.GetAllFilesByFolder(a, "*.txt", true).Cast<string>().Select(Path.GetFileName).OrderBy(n => n));
                // Non-recursive listing sees only one.txt at the top level.
                Assert.Single(ComHelper.GetAllFilesByFolder(a, "*", false));
                Assert.Equal(3, ComHelper.GetAllFilesByFolder(a, "", true).Count);
                // An empty or null pattern lists every file, just like no pattern.
                Assert.Equal(3, ComHelper.GetAllFilesByFolder(a, null, true).Count);
                // A path that is not an existing folder gives an empty list rather than an
                // exception.
                Assert.Empty(ComHelper.GetAllFilesByFolder(dir.File("none"), true));

                string b = Path.Combine(dir.Path, "b");
                DirFileHelper.CopyDir(a, b);
                Assert.Equal("2", File.ReadAllText(Path.Combine(b, "sub", "two.txt")));
                // Copying onto a folder that already holds the copy throws IOException instead of
                // overwriting.
                Assert.Throws<IOException>(() => DirFileHelper.CopyDir(a, b));

                string c = Path.Combine(dir.Path, "c");
                DirFileHelper.MoveDir(b, c);
                // MoveDir leaves no source folder behind.
                Assert.False(Directory.Exists(b));
                Assert.Equal("3", File.ReadAllText(Path.Combine(c, "sub", "three.log")));

                ComHelper.DeleteFolder(c);
                Assert.False(Directory.Exists(c));
            }
        }

        [Fact]
        public void FilesAreCopiedMovedAndDeleted()
        {
            using (var dir = new TestDir())
            {
                string one = dir.File("one.txt", "1"), two = dir.File("two.txt"), three = dir.File("x/three.txt");
                Assert.True(ComHelper.CopyFile(one, two));
                // The first copy succeeds because two did not exist yet. Copying again fails while
                // overwrite is off, and passing true allows it.
                Assert.False(ComHelper.CopyFile(one, two));
                Assert.True(ComHelper.CopyFile(one, two, true));
                // FileHelper.CopyFile follows the same overwrite rule.
                Assert.False(FileHelper.CopyFile(one, two));
                Assert.True(FileHelper.CopyFile(one, two, true));

                // The x folder must exist before a file can be moved to three.
                Assert.True(FileHelper.CreateDirectory(Path.Combine(dir.Path, "x")));
                Assert.True(FileHelper.MoveFile(two, three));
                Assert.False(FileHelper.Exists(two));
                Assert.True(FileHelper.Exists(three));
                // A second move fails because the source is already gone.
                Assert.False(FileHelper.MoveFile(two, three));
                Assert.True(FileHelper.DeleteFile(three));
                Assert.False(FileHelper.Exists(three));
                // An empty path gives false rather than throwing.
                Assert.False(FileHelper.DeleteFile(""));
            }
        }

        [Fact]
        public void PathHelpersTakePathsApart()
        {
            Assert.Equal("/opt/pems", FileHelper.GetDirectoryName("/opt/pems/app.exe"));
            Assert.Equal(".exe", FileHelper.GetExtension("/opt/pems/app.exe"));
            Assert.Equal("app.exe", FileHelper.GetFileName("/opt/pems/app.exe"));
            Assert.Equal("app", FileHelper.GetFileNameWithoutExtension("/opt/pems/app.exe"));
            // GetFullPath resolves the .. segment, and an empty path gives an empty string instead
            // of an exception.
            Assert.Equal("/opt/pems/app.exe", FileHelper.GetFullPath("/opt/x/../pems/app.exe"));
            Assert.Equal("", FileHelper.GetFullPath(""));
            Assert.Equal("/opt/app.log", FileHelper.ChangeExtension("/opt/app.exe", ".log"));
            // A null path gives an empty string.
            Assert.Equal("", FileHelper.ChangeExtension(null, ".log"));
            Assert.True(FileHelper.IsFileNameValid("app.exe"));
            // A leading space makes a file name invalid, and so does a separator.
            Assert.False(FileHelper.IsFileNameValid(" app.exe"));
            Assert.False(FileHelper.IsFileNameValid("a/b"));
            Assert.True(FileHelper.IsPathNameValid("/opt/pems"));
            // A trailing space or a NUL character makes a path invalid.
            Assert.False(FileHelper.IsPathNameValid("/opt/pems "));
            Assert.False(FileHelper.IsPathNameValid("/opt\0"));
        }

        [Fact]
        public void DirHelperNormalisesWindowsPaths()
        {
            // Mixed slashes, doubled separators and spaces around a segment are accepted. The
            // segment " Logs " becomes Logs, and the result uses single backslashes with a
            // trailing one.
            var dir = new DirHelper(@"d:/Data\\PEMS/ Logs \");
            Assert.True(dir.IsValidDir);
            Assert.True(dir.IsPathRooted);
            Assert.Equal("d:", dir.DirRoot);
            Assert.Equal("Logs", dir.DirName);
            Assert.Equal(@"d:\Data\PEMS\Logs\", dir.ToString());
            // The parent keeps its trailing backslash.
            Assert.Equal(@"d:\Data\PEMS\", dir.DirParent);
            Assert.Equal(new[] { "Data", "PEMS" }, new DirHelper(@"Data\PEMS").DirArray);
            // A relative path has no root, and DirArray holds its segments in order.
            Assert.Equal("", new DirHelper(@"Data\PEMS").DirRoot);

            Assert.False(new DirHelper("").IsValidDir);
            // The drive part must be a letter, so 1: fails, as do empty input and a NUL character.
            Assert.False(new DirHelper(@"1:\Data").IsValidDir);
            Assert.False(new DirHelper("C:\\Da\0ta").IsValidDir);
        }
    }
}
