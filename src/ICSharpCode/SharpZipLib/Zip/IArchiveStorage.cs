/*
 * Defines how an archive update obtains its streams: either a temporary output later turned into
 * the final stream, or a stream opened for direct in-place update, as chosen by UpdateMode.
 */
using System.IO;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ICSharpCode.SharpZipLib.Zip
{
	public enum FileUpdateMode : int
	{
		Safe,	
		Direct,	
	}
		
	public interface IArchiveStorage
	{
		FileUpdateMode UpdateMode { get; }
		
		Stream GetTemporaryOutput();
			
		Stream ConvertTemporaryToFinal();
			
		Stream MakeTemporaryCopy(Stream stream);
				
		Stream OpenForDirectUpdate(Stream stream);

		void Dispose();
	}
}
