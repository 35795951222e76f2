/*
 * Two stream helpers. ReadFully calls Read repeatedly until exactly the requested bytes have
 * arrived. Copy pumps a source into a destination through a buffer the caller supplies, until the
 * source is exhausted.
 */
using System;
using System.Runtime.CompilerServices;
namespace ICSharpCode.SharpZipLib.Core
{
	public sealed class StreamUtils
	{
		public static void ReadFully(System.IO.Stream stream, byte[] buffer)
		{
			ReadFully(stream, buffer, 0, buffer.Length);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ReadFully(System.IO.Stream stream, byte[] buffer, int offset, int count)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			// offset may equal buffer.Length only when count is zero, and then the read does
			// nothing.
			if (offset < 0 || offset > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("offset");
			}
			if (count < 0 || offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			while (count > 0)
			{
				int bytesRead = stream.Read(buffer, offset, count);
				// A Read that returns zero means the stream ended before count bytes arrived, so a
				// short read is treated as an error rather than returned as a partial result.
				if (bytesRead <= 0)
				{
					throw new System.IO.EndOfStreamException();
				}
				offset += bytesRead;
				count -= bytesRead;
			}
		}
		public static void Copy(System.IO.Stream source, System.IO.Stream destination, byte[] buffer)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (destination == null)
			{
				throw new ArgumentNullException("destination");
			}
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (buffer.Length < 128)
			{
				throw new ArgumentException("Buffer is too small", "buffer");
			}
			bool copying = true;
			while (copying)
			{
				int bytesRead = source.Read(buffer, 0, buffer.Length);
				if (bytesRead > 0)
				{
					destination.Write(buffer, 0, bytesRead);
				}
				else
				{
					// The destination is flushed once, only after a zero-length read marks the end
					// of the source, and it is left open.
					destination.Flush();
					copying = false;
				}
			}
		}
		private StreamUtils()
		{
		}
	}
}
