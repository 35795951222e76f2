namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines known values for the <see cref="ZipEntry.CompressionMethod">CompressionMethod</see> property.
	/// </summary>
	public enum CompressionMethod {
		/// <summary>
		/// The entry is stored (no compression)
		/// </summary>
		Stored   = 0,
		/// <summary>
		/// The entry is Deflated
		/// </summary>
		Deflated = 8,
		/// <summary>
		/// The entry is Deflate enhanced (deflate64)
		/// </summary>
		Deflate64 = 9,
		/// <summary>
		/// The entry is bzip2 compressed
		/// </summary>
		BZip2 = 12,

		/// <summary>
		///  Defined by Winzip AES encryption.
		/// </summary>
		WinZipAES = 99,
	}
}
