namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Determines whether Zip64 extensions are used when creating Zip files.
	/// </summary>
	/// <remarks>
	/// Note that <b>Off</b> is not supported when adding entries using the <see cref="ZipFile"/> class
	/// and using any non-seekable <see cref="IArchiveStorage"/> for output.
	/// Such as when the <see cref="ZipFile"/> is used with a non-seekable <see cref="Stream"/> or the
	/// <see cref="ZipOutputStream"/> class is used.
	/// In those cases <b>On</b> is always assumed and an exception will be thrown if
	/// the Zip64 extensions are not enabled for those.
	/// </remarks>
	public enum UseZip64 {
		/// <summary>
		/// Zip64 extensions are turned on.
		/// </summary>
		On = 1,

		/// <summary>
		/// If required zip 64 extensions are turned on.
		/// </summary>
		Dynamic = 2,

		/// <summary>
		/// Zip64 extensions are never used.
		/// </summary>
		Off = 0,
	}
}
