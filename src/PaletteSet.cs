using System;
using System.Drawing;

namespace MAPJESTER
{
	/// <summary>
	/// count palettes of size colours, length bytes a palette, starting at offset + index * count *
	/// length. Each colour is a 15-bit BGR word, 5 bits a channel.
	/// </summary>
	public class PaletteSet
	{
		private int start, count, size, length;

		/// <summary>
		/// The colours as ARGB, [palette][colour].
		/// </summary>
		public int[][] Palettes;

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		public PaletteSet(byte[] rom, int index, int offset, int count, int size, int length)
		{
			this.start = offset + index * count * length;
			this.count = count;
			this.size = size;
			this.length = length;
			Palettes = new int[count][];
			for (int p = 0; p < count; p++)
			{
				Palettes[p] = new int[size];
				for (int c = 0; c < size; c++)
				{
					int bgr = Bits.GetShort(rom, start + p * length + c * 2);
					Palettes[p][c] = Color.FromArgb((bgr & 0x1F) << 3, ((bgr >> 5) & 0x1F) << 3, ((bgr >> 10) & 0x1F) << 3).ToArgb();
				}
			}
		}

		/// <summary>
		/// Writes the colours back to the ROM.
		/// </summary>
		public void Assemble()
		{
			for (int p = 0; p < count; p++)
			{
				for (int c = 0; c < size; c++)
				{
					Color color = Color.FromArgb(Palettes[p][c]);
					Bits.SetShort(rom, start + p * length + c * 2, (color.R >> 3) | ((color.G >> 3) << 5) | ((color.B >> 3) << 10));
				}
			}
		}
	}
}
