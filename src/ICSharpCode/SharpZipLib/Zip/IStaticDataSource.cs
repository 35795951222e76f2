using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Represents a source of data that can be evaluated multiple times.
	/// </summary>
	public interface IStaticDataSource {
		/// <summary>
		/// Get a <see cref="Stream"/> containing the data.
		/// </summary>
		/// <returns>Returns a <see cref="Stream"/> containing the data.</returns>
		/// <remarks>
		/// Archives are not <see cref="Stream.Position">positioned</see> before using the returned <see cref="Stream">stream</see>.
		/// Each call to <see cref="GetSource">GetSource</see>
		/// should return a <see cref="Stream"/> that is <see cref="Stream.Position">positioned</see> at zero.</remarks>
		Stream GetSource();
	}
}
