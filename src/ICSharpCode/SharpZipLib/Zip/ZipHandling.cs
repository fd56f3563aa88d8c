using System;
using System.IO;
using System.Security.Cryptography;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Encryption;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Bits of the zip general purpose flag. Method spans two bits, 0x0006, so it is a mask rather
	/// than a single flag.
	/// </summary>
	[Flags]
	public enum GeneralBitFlags : int
	{
		Encrypted				= 0x0001,
		Method					= 0x0006,
		/// <summary>
		/// When set, CRC and sizes follow the entry data instead of sitting in the local header.
		/// </summary>
		Descriptor				= 0x0008,
		ReservedPKware4			= 0x0010,
		Patched					= 0x0020,
		StrongEncryption		= 0x0040,
		Unused7					= 0x0080,
		Unused8					= 0x0100,
		Unused9					= 0x0200,		
		Unused10				= 0x0400,
		/// <summary>
		/// When set, entry names and comments are encoded as UTF-8.
		/// </summary>
		UnicodeText				= 0x0800,
		EnhancedCompress		= 0x1000,
		HeaderMasked			= 0x2000,
		ReservedPkware14		= 0x4000,
		ReservedPkware15		= 0x8000
	}

	/// <summary>
	/// The values are the method numbers stored in zip headers, so they must not be renumbered.
	/// </summary>
	public enum CompressionMethod
	{
		Stored					= 0,
		Deflated				= 8,
		Deflate64				= 9,
		BZip2					= 11,
	
		/// <summary>
		/// WinZip special for AES encryption.
		/// </summary>
		WinZipAES				= 99,
	}
	
	/// <summary>
	/// The numbers are stored in the host byte of zip headers, so keep them fixed.
	/// </summary>
	public enum HostSystemID
	{
		Msdos					= 0, 	// Short name, size Date and Time
		Amiga					= 1,	
		OpenVms					= 2,	
		Unix					= 3,	
		VMCms					= 4,	
		AtariST					= 5,	
		OS2						= 6,	
		Macintosh				= 7,	
		ZSystem					= 8,	
		Cpm						= 9,	
		WindowsNT				= 10,	
		MVS						= 11,	
		Vse						= 12,	
		AcornRisc				= 13,	
		Vfat					= 14, // Long name, Unicode, access flags
		AlternateMvs			= 15,	
		BeOS					= 16,	
		Tandem					= 17,	
		OS400					= 18,	
		OSX						= 19,
		
		/// <summary>
		/// WinZip special for AES encryption.
		/// </summary>
		WinZipAES				= 99,
	}

	/// <summary>
	/// An extra data block identified by TagID. SetData takes count bytes starting at offset.
	/// </summary>
	public interface ITaggedData
	{
		short TagID { get; }
		
		void SetData(byte[] data, int offset, int count);
		
		byte[] GetData();
	}

	internal interface ITaggedDataFactory
	{
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
	
	public interface IStaticDataSource
	{
		Stream GetSource();
	}
	
	public interface IDynamicDataSource
	{
		Stream GetSource(ZipEntry entry, string name);
	}
	
	/// <summary>
	/// The ids are stored in strong encryption headers. 0xffff marks an algorithm that is not
	/// recognised.
	/// </summary>
	public enum EncryptionAlgorithm
	{
		None		= 0x0000,	// No encryption.
		PkzipClassic= 0x0001,	// PKZip 2.0 encryption - Weak and should only ever be used for backwards compatability.

		// The following algorithms are used with Strong Encryption (SE).
		Des			= 0x6601,	// Specifies the Data Encryption Standard.
		RC2			= 0x6602,	// Specifies the Rivest Cipher 2.	
		TripleDes168= 0x6603,	// Triple DES with 168 bit key length.
		TripleDes112= 0x6609,	// Triple DES with 112 bit key length.
		Aes128		= 0x660e,	// AES 128.
		Aes192		= 0x660f,	// AES 192.
		Aes256		= 0x6610,	// AES 256.
		RC2Corrected= 0x6702,	// Specifies the corrected Rivest Cipher 2, but this has low level support only.
		Blowfish	= 0x6720,	// Specifies the Blowfish cipher
		Twofish		= 0x6721,	// Specifies the Twofish cipher
		RC4			= 0x6801,	// Specifies the Rivest Cipher.
		Unknown		= 0xffff,	// Unknown algorithm.
	}

	public enum TestOperation
	{	
		Initialising,
		EntryHeader,
		EntryData,
		EntryComplete,
		MiscellaneousTests,
		Complete,
	}

	public enum TestStrategy
	{
		FindFirstError,
		FindAllErrors,
	}

	public delegate void ZipTestResultHandler(TestStatus status, string message);
}
