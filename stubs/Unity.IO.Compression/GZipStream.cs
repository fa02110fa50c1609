// Stand-in for the Unity.IO.Compression library's GZipStream: hands the work on to
// System.IO.Compression.GZipStream. CompressionMode is the program's own file
// (src/Unity/IO/Compression/CompressionEnums.cs), built into this assembly.
using System.IO;

namespace Unity.IO.Compression
{
	public class GZipStream : Stream
	{
		readonly Stream baseStream;
		readonly System.IO.Compression.GZipStream inner;

		public GZipStream(Stream stream, CompressionMode mode)
		{
			baseStream = stream;
			inner = new System.IO.Compression.GZipStream(stream,
				mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress);
		}

		public override bool CanRead { get { return inner.CanRead; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return inner.CanWrite; } }
		public override long Length { get { return inner.Length; } }
		public override long Position { get { return inner.Position; } set { inner.Position = value; } }

		// Timeouts are those of the wrapped stream (a network response stream has them).
		public override bool CanTimeout { get { return baseStream.CanTimeout; } }
		public override int ReadTimeout { get { return baseStream.ReadTimeout; } set { baseStream.ReadTimeout = value; } }
		public override int WriteTimeout { get { return baseStream.WriteTimeout; } set { baseStream.WriteTimeout = value; } }

		public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
		public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
		public override void Flush() { inner.Flush(); }
		public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
		public override void SetLength(long value) { inner.SetLength(value); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
