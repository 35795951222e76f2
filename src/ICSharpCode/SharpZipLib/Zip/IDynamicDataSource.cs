using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Provides a dynamically generated source of bytes to be stored within a zip archive.
	/// </summary>
	public interface IDynamicDataSource
	{
		/// <summary>
		/// Get a source for a <see cref="ZipEntry">Zip entry</see> data.
		/// </summary>
		/// <param name="entry">The <see cref="ZipEntry">entry</see> to get data for.</param>
		/// <param name="name">The name of the file.</param>
		/// <returns>Returns a <see cref="Stream"/> that provides data for the given entry.</returns>
		Stream GetSource(ZipEntry entry, string name);
	}
}
