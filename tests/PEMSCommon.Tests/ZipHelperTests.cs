/*
 * Zips a folder and unzips it back, applies a name filter, and refuses entries whose paths climb
 * out of the target. It also round-trips byte arrays and checks null results and exceptions on bad
 * input.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace PEMSCommon.Tests
{
    public class ZipHelperTests
    {
        [Fact]
        public void FolderRoundTripsWithSubfolderAndEmptyFolder()
        {
            using (var dir = new TestDir())
            {
                dir.File("src/a.txt", "A");
                dir.File("src/sub/b.txt", "B");
                // Created by hand because TestDir.File makes folders only for files it writes;
                // this checks that an empty folder survives the round trip.
                Directory.CreateDirectory(Path.Combine(dir.Path, "src", "empty"));
                // File without text only builds the path; ZipDir creates the archive.
                string zip = dir.File("pkg.zip"), outDir = Path.Combine(dir.Path, "out");

                // Entries are stored relative to src, so after unzipping, a.txt is directly under
                // out, not out/src.
                ZipHelper.ZipDir(zip, Path.Combine(dir.Path, "src"));
                Assert.True(ZipHelper.IsUnzipDir(zip));
                Assert.True(ZipHelper.UnzipDir(zip, outDir));
                Assert.Equal("A", File.ReadAllText(Path.Combine(outDir, "a.txt")));
                Assert.Equal("B", File.ReadAllText(Path.Combine(outDir, "sub", "b.txt")));
                Assert.True(Directory.Exists(Path.Combine(outDir, "empty")));
            }
        }

        [Fact]
        public void FilterKeepsOnlyMatchingFiles()
        {
            using (var dir = new TestDir())
            {
                dir.File("src/keep.txt", "K");
                dir.File("src/json_backup_1.json", "J");
                string zip = dir.File("pkg.zip"), outDir = Path.Combine(dir.Path, "out");
                // With the leading '-', the regex names files to leave out: json_backup_1.json
                // matches and is dropped, keep.txt stays.
                ZipHelper.ZipDir(zip, Path.Combine(dir.Path, "src"), @"-^.*json_backup_.*$");
                ZipHelper.UnzipDir(zip, outDir);
                Assert.True(File.Exists(Path.Combine(outDir, "keep.txt")));
                Assert.False(File.Exists(Path.Combine(outDir, "json_backup_1.json")));
            }
        }

        [Fact]
        public void EntryThatClimbsOutIsRefused()
        {
            using (var dir = new TestDir())
            {
                string zip = dir.File("evil.zip");
                using (var s = new ZipOutputStream(File.Create(zip)))
                {
                    // The entry name "../evil.txt" would resolve to the folder above out.
                    s.PutNextEntry(new ZipEntry("../evil.txt"));
                    s.Write(new byte[] { 1 }, 0, 1);
                }
                // Unzipping throws InvalidDataException, and the next line checks that nothing was
                // written above out.
                Assert.Throws<InvalidDataException>(() => ZipHelper.UnzipDir(zip, Path.Combine(dir.Path, "out")));
                Assert.False(File.Exists(Path.Combine(dir.Path, "evil.txt")));
            }
        }

        [Fact]
        public void BytesRoundTrip()
        {
            using (var dir = new TestDir())
            {
                byte[] data = Encoding.UTF8.GetBytes("PEMS package bytes");
                Assert.Equal(data, ZipHelper.GetUnZipBytes(ZipHelper.GetZipBytes(data)));
                Assert.Equal(data, ZipHelper.GetUnZipBytes(ZipHelper.ZipAppointFileBytes(dir.File("f.bin", "PEMS package bytes"))));
                // A file that does not exist gives null, and so does a null byte array.
                Assert.Null(ZipHelper.ZipAppointFileBytes(dir.File("missing.bin")));
                Assert.Null(ZipHelper.GetZipBytes(null));
            }
        }

        [Fact]
        public void NonZipThrows()
        {
            using (var dir = new TestDir())
            {
                string bad = dir.File("bad.zip", "this is not a zip file at all");
                // A plain text file is not treated as an unzippable archive that returns false;
                // both calls throw.
                Assert.ThrowsAny<Exception>(() => ZipHelper.IsUnzipDir(bad));
                Assert.ThrowsAny<Exception>(() => ZipHelper.UnzipDir(bad, Path.Combine(dir.Path, "out")));
            }
        }
    }
}
