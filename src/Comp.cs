using System;
using System.Collections.Generic;

namespace MAPJESTER
{
	/// <summary>
	/// Reads and writes compressed blocks. A block is a 16-bit decompressed length, then commands
	/// until that many bytes are out: a command byte below 0x80 copies the next (c + 1) bytes as
	/// they are; from 0x80 up it copies (c &amp; 0x7F) + 3 bytes starting (next byte + 1) bytes back
	/// in the output, so a copy may overlap what it writes.
	/// </summary>
	public static class Comp
	{
		#region Decompression

		/// <summary>
		/// Decompresses the block at offset.
		/// </summary>
		private static byte[] Decompress(byte[] rom, int offset)
		{
			byte[] output = new byte[Bits.GetShort(rom, offset)];
			offset += 2;
			int i = 0;
			while (i < output.Length)
			{
				int command = rom[offset++];
				if (command < 0x80)
				{
					Buffer.BlockCopy(rom, offset, output, i, command + 1);
					offset += command + 1;
					i += command + 1;
				}
				else
				{
					int length = (command & 0x7F) + 3;
					int source = i - (rom[offset++] + 1);
					// Byte by byte, so a copy that overlaps its own output repeats it.
					for (int j = 0; j < length; j++)
						output[i++] = output[source + j];
				}
			}
			return output;
		}

		public static byte[] DecompressSD3_TILESETS(byte[] rom, int offset)
		{
			return Decompress(rom, offset);
		}

		/// <summary>
		/// Decompresses graphics number index, through its 24-bit pointer at 0xD02D0.
		/// </summary>
		public static byte[] DecompressSD3_GRAPHICS(byte[] rom, int index)
		{
			return Decompress(rom, Bits.GetInt24(rom, (index & 0x1FFF) * 3 + 0xD02D0) - 0xC00000);
		}

		/// <summary>
		/// A tilemap is its width and height in tiles, then a block of width * height words row by
		/// row. The result is always 64 tiles wide and 64 high, the rows at the top left.
		/// </summary>
		public static byte[] DecompressSD3_TILEMAPS(byte[] rom, int offset)
		{
			int width = rom[offset];
			int height = rom[offset + 1];
			byte[] words = Decompress(rom, offset + 2);
			byte[] tilemap = new byte[64 * 64 * 2];
			for (int y = 0; y < height; y++)
				Buffer.BlockCopy(words, y * width * 2, tilemap, y * 64 * 2, width * 2);
			return tilemap;
		}

		public static byte[] DecompressSD3_SOLIDITY(byte[] rom, int offset)
		{
			return Decompress(rom, offset);
		}

		public static byte[] DecompressSD3_WMGRAPHICSET(byte[] rom, int offset)
		{
			return Decompress(rom, offset);
		}

		public static byte[] DecompressSD3_WMTILEMAP(byte[] rom, int offset)
		{
			return Decompress(rom, offset);
		}

		/// <summary>
		/// The number of bytes the block at offset takes, its length included.
		/// </summary>
		public static int BlockSize(byte[] rom, int offset)
		{
			int length = Bits.GetShort(rom, offset);
			int start = offset;
			offset += 2;
			for (int i = 0; i < length; )
			{
				int command = rom[offset++];
				if (command < 0x80)
				{
					offset += command + 1;
					i += command + 1;
				}
				else
				{
					offset++;
					i += (command & 0x7F) + 3;
				}
			}
			return offset - start;
		}

		#endregion

		#region Compression

		/// <summary>
		/// Compresses data into a whole block, length included. Each step takes the longest copy
		/// (3 to 130 bytes, up to 256 bytes back) or else one more byte as it is, so the block is
		/// never longer than the bytes stored as they are.
		/// </summary>
		public static byte[] Compress(byte[] data)
		{
			return Compress(data, 0);
		}

		/// <summary>
		/// Compresses data as above, into a block of exactly size bytes where that is more than
		/// it needs: the first copies give their bytes, one at a time, to the bytes as they are
		/// before them, and those bytes are stored in more, shorter runs. The block takes at most
		/// two bytes for each byte of data, plus its length; a size it can't reach or can't fit
		/// in gives the largest or the shortest block.
		/// </summary>
		public static byte[] Compress(byte[] data, int size)
		{
			// Each copy: where it starts in data, its length and how far back it reads.
			List<int[]> copies = new List<int[]>();
			int i = 0;
			while (i < data.Length)
			{
				int bestLength = 0, bestDistance = 0;
				for (int distance = 1; distance <= 256 && distance <= i; distance++)
				{
					int length = 0;
					while (length < 130 && i + length < data.Length && data[i + length] == data[i - distance + length])
						length++;
					if (length > bestLength)
					{
						bestLength = length;
						bestDistance = distance;
					}
				}
				if (bestLength >= 3)
				{
					copies.Add(new int[] { i, bestLength, bestDistance });
					i += bestLength;
				}
				else
					i++;
			}
			// The largest block: two bytes for each copy and for each byte as it is.
			int largest = 2 + 2 * data.Length;
			foreach (int[] copy in copies)
				largest -= 2 * copy[1] - 2;
			// The first copy always follows bytes as they are, so the bytes it gives join their
			// run and the shortest block stays within the size.
			while (largest < size && copies.Count > 0)
			{
				int[] first = copies[0];
				if (first[1] == 3)
				{
					copies.RemoveAt(0);
					largest += 4;
				}
				else
				{
					first[0]++;
					first[1]--;
					largest += 2;
				}
			}
			// What the runs of bytes as they are may still save below the largest block.
			int spare = largest - size;
			List<byte> output = new List<byte>();
			output.Add((byte)data.Length);
			output.Add((byte)(data.Length >> 8));
			i = 0;
			for (int c = 0; c <= copies.Count; c++)
			{
				int literals = (c < copies.Count ? copies[c][0] : data.Length) - i;
				int runs = Math.Max((literals + 127) / 128, literals - Math.Max(spare, 0));
				spare -= literals - runs;
				for (; runs > 0; runs--)
				{
					int run = Math.Min(128, literals - (runs - 1));
					output.Add((byte)(run - 1));
					for (int j = 0; j < run; j++)
						output.Add(data[i++]);
					literals -= run;
				}
				if (c < copies.Count)
				{
					output.Add((byte)(0x80 | (copies[c][1] - 3)));
					output.Add((byte)(copies[c][2] - 1));
					i += copies[c][1];
				}
			}
			return output.ToArray();
		}

		#endregion
	}
}
