/*
 * Each method works on the given array directly with no bounds checks, so an offset that runs past
 * the end throws IndexOutOfRangeException or ArgumentException.
 */
using System;

namespace MAPJESTER
{
	/// <summary>
	/// Reads and writes little-endian values and single bits in a byte array.
	/// </summary>
	public static class Bits
	{
		public static ushort GetShort(byte[] data, int offset)
		{
			return (ushort)(data[offset] | (data[offset + 1] << 8));
		}

		public static void SetShort(byte[] data, int offset, int value)
		{
			// Only the low 16 bits of value are written: 0x12345 stores 0x45, then 0x23.
			data[offset] = (byte)value;
			data[offset + 1] = (byte)(value >> 8);
		}

		public static int GetInt24(byte[] data, int offset)
		{
			return data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16);
		}

		public static bool GetBit(byte[] data, int offset, int bit)
		{
			return (data[offset] & (1 << bit)) != 0;
		}

		public static void SetBit(byte[] data, int offset, int bit, bool value)
		{
			if (value)
				data[offset] |= (byte)(1 << bit);
			else
				data[offset] &= (byte)~(1 << bit);
		}

		public static byte[] GetBytes(byte[] data, int offset, int length)
		{
			byte[] result = new byte[length];
			Buffer.BlockCopy(data, offset, result, 0, length);
			return result;
		}

		public static byte[] Copy(byte[] data)
		{
			// Clone gives a separate array, so later writes to one leave the other unchanged.
			return (byte[])data.Clone();
		}
	}
}
