/*
 * Wraps SharpZipLib: the ZipDir overloads compress a whole directory tree with FastZip, UnzipDir
 * streams each entry of an archive to disk, and IsUnzipDir reads every entry to show an archive
 * can be opened. UnzipDir sends every target path through GetEntryPath, which rejects entries that
 * would land outside the extraction directory. The byte helpers wrap a buffer as a one-entry zip
 * in memory and read the first entry back out; errors in the disk methods propagate to the caller.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace PEMSCommon
{
    public class ZipHelper
    {
        public ZipHelper()
        {
        }

        /// <summary>
        ///  压缩应用程序文件
        /// </summary>
        /// <param name="_FileName">压缩文件名称（*.zip)</param>
        /// <param name="_Directory">压缩目录</param>
        /// <returns></returns>
        public static void ZipDir(string _FileName, string _Directory)
        {
            try
            {
                var fz = new FastZip();
                // Empty folders are stored as directory entries so the tree is rebuilt exactly on
                // extraction; the recurse argument of true includes all subdirectories.
                fz.CreateEmptyDirectories = true;
                fz.CreateZip(_FileName, _Directory, true, "");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 压缩应用程序文件（带过滤条件）
        /// </summary>
        /// <param name="_FileName">压缩文件名称（*.zip)</param>
        /// <param name="_Directory">压缩目录</param>
        /// <param name="_fileFilter">过滤条件 json_backup_*  就是过滤该目录下所有以json_backup_开头的文件或文件夹 </param>
        /// <returns></returns>
        public static void ZipDir(string _FileName, string _Directory, string _fileFilter)
        {
            try
            {
                var fz = new FastZip();
                fz.CreateEmptyDirectories = true;

                fz.CreateZip(_FileName, _Directory, true, _fileFilter);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///  解压应用程序文件 
        /// </summary>
        /// <param name="_FileName">压缩文件名称（*.zip)</param>
        /// <param name="_Directory">解压到目录</param>
        /// <returns></returns>
        public static bool UnzipDir(string _FileName, string _Directory)
        {
            ZipInputStream s = null;
            try
            {
                // The target directory is created up front so entries at the archive root have
                // somewhere to go.
                if (!Directory.Exists(_Directory))
                {
                    Directory.CreateDirectory(_Directory);
                }
                s = new ZipInputStream(File.OpenRead(_FileName));
                ZipEntry entry;
                while ((entry = s.GetNextEntry()) != null)
                {
                    // A directory entry such as "dir/" gives directory "dir" and an empty file
                    // name, so only the folder is created; "a/b.txt" creates "a" and then writes
                    // b.txt; a root-level "x.txt" has an empty directory part and skips folder
                    // creation.
                    string directoryName = Path.GetDirectoryName(entry.Name);
                    string fileName = Path.GetFileName(entry.Name);
                    if (directoryName != string.Empty)
                    {
                        Directory.CreateDirectory(GetEntryPath(_Directory, directoryName));
                    }
                    if (fileName != string.Empty)
                    {
                        // File.Create overwrites an existing file of the same name.
                        using (FileStream streamWriter = File.Create(GetEntryPath(_Directory, entry.Name)))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                // Read returns 0 at the end of the current entry's data, ending
                                // this loop; the next GetNextEntry then moves to the following
                                // entry. Data is copied in 2048-byte chunks.
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else break;
                            }
                            streamWriter.Close();
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (s != null)
                    s.Close();
            }
        }

        /// <summary>
        /// Resolves an entry name against the extraction root and throws if the result leaves it.
        /// The root gets a trailing separator, and one is appended to the candidate too, so the
        /// root itself passes while a sibling does not: with root "C:\out\", "..\x.txt" resolves to
        /// "C:\x.txt" and throws, and "C:\out2\..." fails because it does not start with "C:\out\".
        /// A rooted entry name replaces the root in Path.Combine and is caught the same way.
        /// Comparison ignores case.
        /// </summary>
        private static string GetEntryPath(string baseDirectory, string entryName)
        {
            string root = Path.GetFullPath(baseDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(root, entryName));
            if (!(fullPath + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("压缩包条目路径超出解压目录：" + entryName);
            return fullPath;
        }

        /// <summary>
        ///  检查压缩文件能否读取
        /// </summary>
        /// <param name="_FileName">压缩文件名称（*.zip)</param>
        /// <returns></returns>
        public static bool IsUnzipDir(string _FileName)
        {
            ZipInputStream s = null;
            try
            {
                s = new ZipInputStream(File.OpenRead(_FileName));
                // Each GetNextEntry call moves past the previous entry, so reaching null means
                // every entry was read without error; a failure reaches the caller as an
                // exception, so the method returns true or throws, never false.
                while ((s.GetNextEntry()) != null) { }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (s != null)
                    s.Close();
            }
        }

        /// <summary>
        /// 压缩应用程序文件
        /// </summary>
        /// <param name="_DirectoryFileName">文件名称</param>
        /// <returns></returns>
        public static byte[] ZipAppointFileBytes(string _DirectoryFileName)
        {
            if (File.Exists(_DirectoryFileName))
            {
                // Retries opening the file for shared reading, with no pause between attempts and
                // a GC.Collect after each failure. TimeSpan.Minutes is the whole-minute part, so
                // retrying stops only once it exceeds 1: at 90 seconds it is 1 and attempts
                // continue, at 120 seconds it is 2 and the loop ends.
                DateTime dt = DateTime.Now;
                FileStream fs = null;
                bool Tr = true;
                while (Tr)
                {
                    try
                    {
                        fs = null;
                        fs = new FileStream(_DirectoryFileName, FileMode.Open, FileAccess.Read,
                            FileShare.Read);
                        Tr = false;
                    }
                    catch (Exception)
                    {
                        if (DateTime.Now.Subtract(dt).Minutes > 1)
                        {
                            Tr = false;
                        }
                        else
                        {      
                            Tr = true;
                        }
                        fs = null;
                        GC.Collect();
                    }
                }
                // A null stream here means the retries ran out, and the result is null, the same
                // as for a missing file.
                if (fs != null)
                {
                    BinaryReader r = new BinaryReader(fs);
                    long fileLength = r.BaseStream.Length;
                    // The length goes through int.Parse, so a file larger than int.MaxValue bytes
                    // throws an OverflowException.
                    byte[] buffer = r.ReadBytes(int.Parse(fileLength.ToString()));
                    r.Close();
                    fs.Close();
                    return GetZipBytes(buffer);
                }
                else
                    return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 压缩文件缓冲
        /// </summary>
        /// <param name="_unZipBytes">系统缓冲</param>
        /// <returns></returns>
        public static byte[] GetZipBytes(byte[] _unZipBytes)
        {
            if (_unZipBytes == null)
                return null;
            MemoryStream ms = new MemoryStream();
            ZipOutputStream s = new ZipOutputStream(ms);
            // The entry name is fixed; GetUnZipBytes takes the first entry whatever its name, so
            // the two helpers pair up.
            ZipEntry entry = new ZipEntry("dummyfile.tmp");
            s.PutNextEntry(entry);
            s.Write(_unZipBytes, 0, _unZipBytes.Length);
            // Closing the zip stream writes the archive's closing records, which must happen
            // before the memory stream's bytes are taken.
            s.Close();
            byte[] reBytes = ms.GetBuffer();
            ms.Close();
            return reBytes;
        }

        /// <summary>
        /// 返回解压缩后的字节缓冲
        /// </summary>
        /// <param name="_zipBytes">压缩文件缓冲</param>
        /// <returns></returns>
        public static byte[] GetUnZipBytes(byte[] _zipBytes)
        {
            if (_zipBytes == null)
                return null;
            MemoryStream ms = new MemoryStream(_zipBytes);
            ZipInputStream s = new ZipInputStream(ms);
            ZipEntry entry = s.GetNextEntry();//获取压缩文件中第一个file 
            if (entry == null)
                return null;
            // The array is sized from the size recorded for the first entry, and that many bytes
            // are read one at a time; any later entries are ignored.
            byte[] returnBytes = new byte[entry.Size];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = (byte)s.ReadByte();
            }
            s.Close();
            ms.Close();
            return returnBytes;
        }
    }
}
