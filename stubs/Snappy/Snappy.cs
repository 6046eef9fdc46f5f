// Replacement for Snappy for .NET (Snappy.SnappyCodec, Snappy.SnappyStream): hands on to the Snappier package.
using System.IO;
using System.IO.Compression;

namespace Snappy
{
	/// <summary>Whole-buffer Snappy blocks (raw block format).</summary>
	public static class SnappyCodec
	{
		public static byte[] Compress(byte[] input)
		{
			return Snappier.Snappy.CompressToArray(input);
		}

		public static byte[] Uncompress(byte[] input)
		{
			return Snappier.Snappy.DecompressToArray(input);
		}
	}

	/// <summary>Snappy framing-format stream over another stream.</summary>
	public class SnappyStream : Stream
	{
		private readonly Snappier.SnappyStream inner;

		public SnappyStream(Stream stream, CompressionMode mode)
		{
			inner = new Snappier.SnappyStream(stream, mode);
		}

		public override bool CanRead { get { return inner.CanRead; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return inner.CanWrite; } }
		public override long Length { get { throw new System.NotSupportedException(); } }
		public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }

		public override int Read(byte[] buffer, int offset, int count)
		{
			return inner.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			inner.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			inner.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}

// The lower-case namespace the code imports; nothing is taken from it. A namespace reaches the game's build only through a type in it.
namespace snappy
{
	internal static class NamespaceMarker { }
}
