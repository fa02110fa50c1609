/*
 * Holds a BMP file header's magic value, file size, reserved field and data offset.
 */
namespace B83.Image.BMP
{
	public struct BMPFileHeader
	{
		public ushort magic;
		public uint filesize;
		public uint reserved;
		public uint offset;
	}
}
