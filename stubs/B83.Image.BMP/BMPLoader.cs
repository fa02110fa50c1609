// Stand-in for the B83.Image.BMP library: BMPLoader reads a BMP file (1, 4, 8, 16, 24 and 32 bits a
// pixel; uncompressed, RLE8, RLE4 and bit fields) into a BMPImage, whose ToTexture2D makes a Texture2D.
using System;
using System.IO;
using UnityEngine;

namespace B83.Image.BMP
{
	/// <summary>
	/// LoadBMP checks the 14 byte file header and the info header, turns away compression modes it
	/// cannot read, and then sets the colour masks. Images under 24 bits a pixel get 5-5-5
	/// defaults, and bit field files take the masks stored in the file. Indexed images get a
	/// palette read next. The reader then seeks to the header's pixel offset and hands off to one
	/// pixel reader, chosen by bit depth and compression, which fills imageData with Color32 rows.
	/// A failed header or an unsupported format is logged and gives null, and a successful load is
	/// ready for ToTexture2D.
	/// </summary>
	public enum BMPComressionMode : int
	{
		BI_RGB = 0x00,
		BI_RLE8 = 0x01,
		BI_RLE4 = 0x02,
		BI_BITFIELDS = 0x03,
		BI_JPEG = 0x04,
		BI_PNG = 0x05,
		BI_ALPHABITFIELDS = 0x06,
	}

	public struct BitmapInfoHeader
	{
		public uint size;
		public int width;
		public int height;
		public ushort nColorPlanes;
		public ushort nBitsPerPixel;
		public BMPComressionMode compressionMethod;
		public uint rawImageSize;
		public int xPPM;
		public int yPPM;
		public uint nPaletteColors;
		public uint nImportantColors;

		public int absWidth { get { return Mathf.Abs(width); } }
		public int absHeight { get { return Mathf.Abs(height); } }
	}

	public class BMPImage
	{
		public BMPFileHeader header;
		public BitmapInfoHeader info;
		public uint rMask = 0x00FF0000;
		public uint gMask = 0x0000FF00;
		public uint bMask = 0x000000FF;
		public uint aMask = 0x00000000;
		public Color32[] palette;
		// Rows from the bottom up, as Texture2D keeps them.
		public Color32[] imageData;

		public Texture2D ToTexture2D()
		{
			var tex = new Texture2D(info.absWidth, info.absHeight);
			tex.SetPixels32(imageData);
			tex.Apply();
			return tex;
		}
	}

	public class BMPLoader
	{
		const ushort MAGIC = 0x4D42; // "BM"

		public BMPImage LoadBMP(byte[] aData)
		{
			using (var stream = new MemoryStream(aData))
			using (var reader = new BinaryReader(stream))
				return LoadBMP(reader);
		}

		BMPImage LoadBMP(BinaryReader aReader)
		{
			BMPImage bmp = new BMPImage();
			if (!ReadFileHeader(aReader, ref bmp.header))
			{
				Debug.LogError("Not a BMP file");
				return null;
			}
			if (!ReadInfoHeader(aReader, ref bmp.info))
			{
				Debug.LogError("Unsupported header format");
				return null;
			}
			if (bmp.info.compressionMethod != BMPComressionMode.BI_RGB
				&& bmp.info.compressionMethod != BMPComressionMode.BI_BITFIELDS
				&& bmp.info.compressionMethod != BMPComressionMode.BI_ALPHABITFIELDS
				&& bmp.info.compressionMethod != BMPComressionMode.BI_RLE4
				&& bmp.info.compressionMethod != BMPComressionMode.BI_RLE8)
			{
				Debug.LogError("Unsupported image format: " + bmp.info.compressionMethod);
				return null;
			}
			long offset = 14 + bmp.info.size;
			aReader.BaseStream.Seek(offset, SeekOrigin.Begin);
			if (bmp.info.nBitsPerPixel < 24)
			{
				bmp.rMask = 0x00007C00;
				bmp.gMask = 0x000003E0;
				bmp.bMask = 0x0000001F;
			}

			if (bmp.info.compressionMethod == BMPComressionMode.BI_BITFIELDS || bmp.info.compressionMethod == BMPComressionMode.BI_ALPHABITFIELDS)
			{
				// With the 40 byte header the masks follow it; larger headers hold them inside.
				if (bmp.info.size == 40)
				{
					bmp.rMask = aReader.ReadUInt32();
					bmp.gMask = aReader.ReadUInt32();
					bmp.bMask = aReader.ReadUInt32();
					if (bmp.info.compressionMethod == BMPComressionMode.BI_ALPHABITFIELDS)
						bmp.aMask = aReader.ReadUInt32();
				}
				else
				{
					aReader.BaseStream.Seek(14 + 40, SeekOrigin.Begin);
					bmp.rMask = aReader.ReadUInt32();
					bmp.gMask = aReader.ReadUInt32();
					bmp.bMask = aReader.ReadUInt32();
					bmp.aMask = aReader.ReadUInt32();
				}
			}
			else if (bmp.info.size >= 56 && bmp.info.nBitsPerPixel == 32)
			{
				aReader.BaseStream.Seek(14 + 40 + 12, SeekOrigin.Begin);
				bmp.aMask = aReader.ReadUInt32();
			}
			if (bmp.info.nPaletteColors > 0 || bmp.info.nBitsPerPixel <= 8)
			{
				aReader.BaseStream.Seek(offset, SeekOrigin.Begin);
				bmp.palette = ReadPalette(aReader, bmp);
			}

			aReader.BaseStream.Seek(bmp.header.offset, SeekOrigin.Begin);
			bool uncompressed = bmp.info.compressionMethod == BMPComressionMode.BI_RGB ||
				bmp.info.compressionMethod == BMPComressionMode.BI_BITFIELDS ||
				bmp.info.compressionMethod == BMPComressionMode.BI_ALPHABITFIELDS;
			if (bmp.info.nBitsPerPixel == 32 && uncompressed)
				Read32BitImage(aReader, bmp);
			else if (bmp.info.nBitsPerPixel == 24 && uncompressed)
				Read24BitImage(aReader, bmp);
			else if (bmp.info.nBitsPerPixel == 16 && uncompressed)
				Read16BitImage(aReader, bmp);
			else if (bmp.info.compressionMethod == BMPComressionMode.BI_RLE4 && bmp.info.nBitsPerPixel == 4 && bmp.palette != null)
				ReadIndexedImageRLE(aReader, bmp, 4);
			else if (bmp.info.compressionMethod == BMPComressionMode.BI_RLE8 && bmp.info.nBitsPerPixel == 8 && bmp.palette != null)
				ReadIndexedImageRLE(aReader, bmp, 8);
			else if (uncompressed && bmp.info.nBitsPerPixel <= 8 && bmp.palette != null)
				ReadIndexedImage(aReader, bmp);
			else
			{
				Debug.LogError("Unsupported file format: " + bmp.info.compressionMethod + " BPP: " + bmp.info.nBitsPerPixel);
				return null;
			}
			// Top-down files (negative height) are turned to the bottom-up order of Texture2D.
			if (bmp.info.height < 0)
				FlipRows(bmp);
			return bmp;
		}

		static void FlipRows(BMPImage bmp)
		{
			int w = bmp.info.absWidth;
			int h = bmp.info.absHeight;
			var row = new Color32[w];
			for (int y = 0; y < h / 2; y++)
			{
				Array.Copy(bmp.imageData, y * w, row, 0, w);
				Array.Copy(bmp.imageData, (h - 1 - y) * w, bmp.imageData, y * w, w);
				Array.Copy(row, 0, bmp.imageData, (h - 1 - y) * w, w);
			}
		}

		static void Read32BitImage(BinaryReader aReader, BMPImage bmp)
		{
			int w = bmp.info.absWidth;
			int h = bmp.info.absHeight;
			Color32[] data = bmp.imageData = new Color32[w * h];
			if (aReader.BaseStream.Position + w * h * 4 > aReader.BaseStream.Length)
			{
				Debug.LogError("Unexpected end of file.");
				return;
			}
			int shiftR = GetShiftCount(bmp.rMask);
			int shiftG = GetShiftCount(bmp.gMask);
			int shiftB = GetShiftCount(bmp.bMask);
			int shiftA = GetShiftCount(bmp.aMask);
			byte a = 255;
			for (int i = 0; i < data.Length; i++)
			{
				uint v = aReader.ReadUInt32();
				byte r = (byte)((v & bmp.rMask) >> shiftR);
				byte g = (byte)((v & bmp.gMask) >> shiftG);
				byte b = (byte)((v & bmp.bMask) >> shiftB);
				if (bmp.aMask != 0)
					a = (byte)((v & bmp.aMask) >> shiftA);
				data[i] = new Color32(r, g, b, a);
			}
		}

		static void Read24BitImage(BinaryReader aReader, BMPImage bmp)
		{
			int w = bmp.info.absWidth;
			int h = bmp.info.absHeight;
			int rowLength = ((24 * w + 31) / 32) * 4;
			int count = rowLength * h;
			int pad = rowLength - w * 3;
			Color32[] data = bmp.imageData = new Color32[w * h];
			if (aReader.BaseStream.Position + count > aReader.BaseStream.Length)
			{
				Debug.LogError("Unexpected end of file. (Have " + (aReader.BaseStream.Position + count) + " bytes, expected " + aReader.BaseStream.Length + " bytes)");
				return;
			}
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					byte b = aReader.ReadByte();
					byte g = aReader.ReadByte();
					byte r = aReader.ReadByte();
					data[x + y * w] = new Color32(r, g, b, 255);
				}
				for (int i = 0; i < pad; i++)
					aReader.ReadByte();
			}
		}

		static void Read16BitImage(BinaryReader aReader, BMPImage bmp)
		{
			int w = bmp.info.absWidth;
			int h = bmp.info.absHeight;
			int rowLength = ((16 * w + 31) / 32) * 4;
			int count = rowLength * h;
			int pad = rowLength - w * 2;
			Color32[] data = bmp.imageData = new Color32[w * h];
			if (aReader.BaseStream.Position + count > aReader.BaseStream.Length)
			{
				Debug.LogError("Unexpected end of file. (Have " + (aReader.BaseStream.Position + count) + " bytes, expected " + aReader.BaseStream.Length + " bytes)");
				return;
			}
			int shiftR = GetShiftCount(bmp.rMask);
			int shiftG = GetShiftCount(bmp.gMask);
			int shiftB = GetShiftCount(bmp.bMask);
			int shiftA = GetShiftCount(bmp.aMask);
			byte a = 255;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					uint v = aReader.ReadByte() | ((uint)aReader.ReadByte() << 8);
					byte r = ScaleTo8Bit((v & bmp.rMask) >> shiftR, bmp.rMask >> shiftR);
					byte g = ScaleTo8Bit((v & bmp.gMask) >> shiftG, bmp.gMask >> shiftG);
					byte b = ScaleTo8Bit((v & bmp.bMask) >> shiftB, bmp.bMask >> shiftB);
					if (bmp.aMask != 0)
						a = ScaleTo8Bit((v & bmp.aMask) >> shiftA, bmp.aMask >> shiftA);
					data[x + y * w] = new Color32(r, g, b, a);
				}
				for (int i = 0; i < pad; i++)
					aReader.ReadByte();
			}
		}

		static byte ScaleTo8Bit(uint aValue, uint aMax)
		{
			if (aMax == 0)
				return 0;
			return (byte)((aValue * 255 + aMax / 2) / aMax);
		}

		static void ReadIndexedImage(BinaryReader aReader, BMPImage bmp)
		{
			int w = bmp.info.absWidth;
			int h = bmp.info.absHeight;
			int bitCount = bmp.info.nBitsPerPixel;
			int rowLength = ((bitCount * w + 31) / 32) * 4;
			int count = rowLength * h;
			Color32[] data = bmp.imageData = new Color32[w * h];
			if (aReader.BaseStream.Position + count > aReader.BaseStream.Length)
			{
				Debug.LogError("Unexpected end of file. (Have " + (aReader.BaseStream.Position + count) + " bytes, expected " + aReader.BaseStream.Length + " bytes)");
				return;
			}
			int mask = (1 << bitCount) - 1;
			for (int y = 0; y < h; y++)
			{
				byte[] row = aReader.ReadBytes(rowLength);
				for (int x = 0; x < w; x++)
				{
					int bit = x * bitCount;
					int index = (row[bit / 8] >> (8 - bitCount - (bit % 8))) & mask;
					data[x + y * w] = index < bmp.palette.Length ? bmp.palette[index] : new Color32(0, 0, 0, 255);
				}
			}
		}

		// Pairs of (count, index): count 0 starts an escape: 0 end of line, 1 end of picture,
		// 2 a move by (dx, dy), n >= 3 a run of n literal indices padded to a 16 bit boundary.
		static void ReadIndexedImageRLE(BinaryReader aReader, BMPImage bmp, int bits)
		{
			int w = bmp.info.absWidth;
			int h = bmp.info.absHeight;
			Color32[] data = bmp.imageData = new Color32[w * h];
			Stream s = aReader.BaseStream;
			int x = 0;
			int y = 0;
			while (s.Position + 1 < s.Length && y < h)
			{
				int count = aReader.ReadByte();
				int value = aReader.ReadByte();
				if (count > 0)
				{
					for (int i = 0; i < count; i++, x++)
					{
						int index = bits == 8 ? value : (i % 2 == 0 ? value >> 4 : value & 0x0F);
						SetIndexed(bmp, data, w, h, x, y, index);
					}
				}
				else if (value == 0)
				{
					x = 0;
					y++;
				}
				else if (value == 1)
				{
					break;
				}
				else if (value == 2)
				{
					x += aReader.ReadByte();
					y += aReader.ReadByte();
				}
				else
				{
					int nBytes = bits == 8 ? value : (value + 1) / 2;
					byte[] literal = aReader.ReadBytes(nBytes);
					for (int i = 0; i < value; i++, x++)
					{
						int index = bits == 8 ? literal[i] : (i % 2 == 0 ? literal[i / 2] >> 4 : literal[i / 2] & 0x0F);
						SetIndexed(bmp, data, w, h, x, y, index);
					}
					if (nBytes % 2 == 1)
						aReader.ReadByte();
				}
			}
		}

		static void SetIndexed(BMPImage bmp, Color32[] data, int w, int h, int x, int y, int index)
		{
			if (x < 0 || x >= w || y < 0 || y >= h)
				return;
			data[x + y * w] = index < bmp.palette.Length ? bmp.palette[index] : new Color32(0, 0, 0, 255);
		}

		static int GetShiftCount(uint mask)
		{
			for (int i = 0; i < 32; i++)
			{
				if ((mask & (1u << i)) != 0)
					return i;
			}
			return 0;
		}

		static bool ReadFileHeader(BinaryReader aReader, ref BMPFileHeader aFileHeader)
		{
			if (aReader.BaseStream.Length < 14)
				return false;
			aFileHeader.magic = aReader.ReadUInt16();
			if (aFileHeader.magic != MAGIC)
				return false;
			aFileHeader.filesize = aReader.ReadUInt32();
			aFileHeader.reserved = aReader.ReadUInt32();
			aFileHeader.offset = aReader.ReadUInt32();
			return true;
		}

		static bool ReadInfoHeader(BinaryReader aReader, ref BitmapInfoHeader aHeader)
		{
			aHeader.size = aReader.ReadUInt32();
			if (aHeader.size == 12)
			{
				// The old OS/2 core header: 16 bit sizes, no compression.
				aHeader.width = aReader.ReadInt16();
				aHeader.height = aReader.ReadInt16();
				aHeader.nColorPlanes = aReader.ReadUInt16();
				aHeader.nBitsPerPixel = aReader.ReadUInt16();
				aHeader.compressionMethod = BMPComressionMode.BI_RGB;
				return true;
			}
			if (aHeader.size < 40)
				return false;
			aHeader.width = aReader.ReadInt32();
			aHeader.height = aReader.ReadInt32();
			aHeader.nColorPlanes = aReader.ReadUInt16();
			aHeader.nBitsPerPixel = aReader.ReadUInt16();
			aHeader.compressionMethod = (BMPComressionMode)aReader.ReadInt32();
			aHeader.rawImageSize = aReader.ReadUInt32();
			aHeader.xPPM = aReader.ReadInt32();
			aHeader.yPPM = aReader.ReadInt32();
			aHeader.nPaletteColors = aReader.ReadUInt32();
			aHeader.nImportantColors = aReader.ReadUInt32();
			return true;
		}

		// The palette follows the info header (and the bit field masks of a 40 byte header).
		static Color32[] ReadPalette(BinaryReader aReader, BMPImage bmp)
		{
			uint count = bmp.info.nPaletteColors;
			if (count == 0u)
				count = 1u << bmp.info.nBitsPerPixel;
			if (bmp.info.size == 40 && (bmp.info.compressionMethod == BMPComressionMode.BI_BITFIELDS))
				aReader.BaseStream.Seek(12, SeekOrigin.Current);
			else if (bmp.info.size == 40 && bmp.info.compressionMethod == BMPComressionMode.BI_ALPHABITFIELDS)
				aReader.BaseStream.Seek(16, SeekOrigin.Current);
			// The OS/2 core header has three bytes an entry, the others four.
			bool core = bmp.info.size == 12;
			var data = new Color32[count];
			for (int i = 0; i < data.Length; i++)
			{
				if (aReader.BaseStream.Position + (core ? 3 : 4) > aReader.BaseStream.Length)
					break;
				byte b = aReader.ReadByte();
				byte g = aReader.ReadByte();
				byte r = aReader.ReadByte();
				if (!core)
					aReader.ReadByte(); // reserved; palette colours are opaque
				data[i] = new Color32(r, g, b, 255);
			}
			return data;
		}
	}
}
