namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// This class defines constants used when updating zip files.
	/// </summary>
	/// <seealso cref="ZipFile.BeginUpdate()">BeginUpdate for ZipFile</seealso>
	/// <seealso cref="ZipOutputStream.SetLength(long)"/>
	public enum FileUpdateMode {
		/// <summary>
		/// Perform all updates on temporary files ensuring that the original file is saved.
		/// </summary>
		Safe,

		/// <summary>
		/// Update the archive directly, which is faster but less safe.
		/// </summary>
		Direct,
	}
}
