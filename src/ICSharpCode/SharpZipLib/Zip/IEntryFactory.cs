/*
 * Defines how zip entries are built from file or directory names, optionally using file system
 * details, with names passed through a replaceable transform.
 */
using ICSharpCode.SharpZipLib.Core;

namespace ICSharpCode.SharpZipLib.Zip
{
	public interface IEntryFactory
	{
		ZipEntry MakeFileEntry(string fileName);

		ZipEntry MakeFileEntry(string fileName, bool useFileSystem);

		ZipEntry MakeDirectoryEntry(string directoryName);

		ZipEntry MakeDirectoryEntry(string directoryName, bool useFileSystem);

		INameTransform NameTransform{ get; set; }
	}
}
