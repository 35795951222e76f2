using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Defines facilities for data storage when updating Zip Archives.
	/// </summary>
	public interface IArchiveStorage {
		/// <summary>
		/// Gets a temporary output <see cref="Stream"/> for performing updates on.
		/// </summary>
		/// <returns>Returns the temporary output stream.</returns>
		Stream GetTemporaryOutput();

		/// <summary>
		/// Converts a temporary <see cref="Stream"/> to its final form.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> that can be used to read
		/// the final storage for the archive.
		/// </returns>
		Stream ConvertTemporaryToFinal();

		/// <summary>
		/// Make a temporary copy of the original stream.
		/// </summary>
		/// <param name="stream">The <see cref="Stream">stream</see> to copy.</param>
		/// <returns>Returns a temporary output <see cref="Stream"/> that is a copy of the input.</returns>
		Stream MakeTemporaryCopy(Stream stream);

		/// <summary>
		/// Return a stream suitable for performing direct updates on the original.
		/// </summary>
		/// <param name="stream">The original input <see cref="Stream"/>.</param>
		/// <returns>A <see cref="Stream"/> suitable for updating.</returns>
		/// <remarks>Stream <see cref="Stream.Position">positioning</see> may be affected.</remarks>
		Stream OpenForDirectUpdate(Stream stream);

		/// <summary>
		/// Dispose this instance.
		/// </summary>
		void Dispose();

		/// <summary>
		/// Get a value indicating the mode of <see cref="ZipFile"/> update that is supported.
		/// </summary>
		/// <returns>A <see cref="FileUpdateMode"/> value that indicates the supported mode.</returns>
		FileUpdateMode UpdateMode { get; }
	}
}
