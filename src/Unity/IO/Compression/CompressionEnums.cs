/*
 * Stream direction for compression and the internal kinds of compressed block.
 */
namespace Unity.IO.Compression
{
	internal enum BlockType
	{
		Uncompressed,
		Static,
		Dynamic,
	}

	public enum CompressionMode
	{
		Decompress,
		Compress,
	}
}
