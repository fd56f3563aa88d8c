namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// The values are fixed explicitly at 0, 1 and 2, so reordering members leaves them unchanged.
	/// </summary>
	public enum UseZip64 : int
	{
		/// <summary>
		/// Zip64 will not be forced on entries during processing.
		/// </summary>
		/// <remarks>An entry can have this overidden if required <see cref="ZipEntry.ForcedZip64"></see></remarks>
		Off = 0,
		/// <summary>
		///  Zip64 will always be used for entries and archive headers
		/// </summary>
		On = 1,
		/// <summary>
		/// ZIp64 will be used when required
		/// </summary>
		Dynamic = 2,
	}	
}
