/*
 * Declares the callback contracts used while scanning files: a transform that rewrites file and
 * directory names, a filter that accepts or rejects a name, and delegate signatures for directory,
 * file, failure and progress events, plus a tar progress message callback.
 */
namespace ICSharpCode.SharpZipLib.Core
{
	public interface INameTransform
	{
		string TransformFile(string name);

		string TransformDirectory(string name);
	}

	public interface IScanFilter
	{
		bool IsMatch(string name);
	}

	public delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);

	public delegate void CompletedFileHandler(object sender, ScanEventArgs e);

	public delegate void ProcessFileHandler(object sender, ScanEventArgs e);

	public delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);

	public delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);

	public delegate void ProgressHandler(object sender, ProgressEventArgs e);

}

namespace ICSharpCode.SharpZipLib.Tar
{
	public delegate void ProgressMessageHandler(TarArchive archive, TarEntry entry, string message);
}
