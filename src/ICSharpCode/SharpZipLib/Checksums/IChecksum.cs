/*
 * Declares shared contracts and constants: a checksum interface fed with byte buffers, the deflate
 * strategy values, and COM interop types from the Windows Script Host runtime library for drives
 * and files. The COM classes have no managed bodies; each method is an extern InternalCall member
 * that the runtime forwards to the COM object by its DispId, with arguments marshalled as the
 * attributes state, such as strings as BSTR and results as interfaces.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ICSharpCode.SharpZipLib.Checksums
{
	/// <summary>
	/// Value is read after any number of Update calls, each feeding one value, a whole buffer or an
	/// offset and count slice; Reset returns to the starting state so one instance can serve
	/// several inputs in turn.
	/// </summary>
	public interface IChecksum
	{
		long Value{ get; }
		void Reset();
		void Update(int value);
		void Update(byte[] buffer);
		void Update(byte[] buffer, int offset, int count);
	}
}

namespace ICSharpCode.SharpZipLib.Zip.Compression
{
	public enum DeflateStrategy
	{
		Default = 0,
		Filtered = 1,
		HuffmanOnly = 2,
	}
}

namespace IWshRuntimeLibrary
{
	[ComVisible(true)]
	public enum DriveTypeConst
	{
		UnknownType = 0,
		Removable = 1,
		Fixed = 2,
		Remote = 3,
		CDRom = 4,
		RamDisk = 5,
	}

	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C7C3F5B2-88A3-11D0-ABCB-00A0C90FFFC0")]
	[ComImport]
	public class DrivesClass : IDriveCollection, Drives, IEnumerable
	{
		/// <summary>
		/// DispId -4 is the standard COM new-enumerator member, and the custom marshaler turns the
		/// returned COM enumerator into an IEnumerator, which is what lets foreach walk the drive
		/// collection.
		/// </summary>
		[TypeLibFunc(TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)]
		[DispId(-4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		public virtual extern IEnumerator GetEnumerator();
	}

	[ComVisible(true)]
	public enum CompareMethod
	{
		BinaryCompare,
		TextCompare,
		DatabaseCompare,
	}

	/// <summary>
	/// Values are powers of two so they can be added together; for example ReadOnly plus Hidden is
	/// 3, and Normal (0) means no bit is set.
	/// </summary>
	[ComVisible(true)]
	public enum FileAttribute
	{
		Normal = 0,
		ReadOnly = 1,
		Hidden = 2,
		System = 4,
		Volume = 8,
		Directory = 16,
		Archive = 32,
		Alias = 1024,
		Compressed = 2048,
	}

	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[DefaultMember("Path")]
	[Guid("C7C3F5B5-88A3-11D0-ABCB-00A0C90FFFC0")]
	[ComVisible(true)]
	public class FileClass : IFile, File
	{
		[DispId(1200)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Delete([In]bool Force = false);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1202)]
		public virtual extern void Copy([In][MarshalAs(UnmanagedType.BStr)]string Destination, [In]bool OverWriteFiles = true);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1204)]
		public virtual extern void Move([In][MarshalAs(UnmanagedType.BStr)]string Destination);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1100)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern TextStream OpenAsTextStream([In]IOMode IOMode = IWshRuntimeLibrary.IOMode.ForReading, [In]Tristate Format = Tristate.TristateFalse);
	}
}
