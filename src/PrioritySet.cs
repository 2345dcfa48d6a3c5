using System;

namespace MAPJESTER
{
	/// <summary>
	/// A priority set, 3 bytes at 0xD0A40 + index * 3: the main screen layers, the subscreen layers
	/// (bit 0 L1, bit 1 L2, bit 2 L3, bit 4 OBJ) and colour math (bit 0 L1, bit 1 L2, bit 5 BG,
	/// bit 6 half intensity, bit 7 subtract the subscreen).
	/// </summary>
	public class PrioritySet
	{
		public bool MainscreenL1, MainscreenL2, SubscreenL1, SubscreenL2, SubscreenL3, SubscreenOBJ;
		public bool ColorMathBG, ColorMathL1, ColorMathL2;
		public int ColorMathMinusSubscreen, ColorMathHalfIntensity;

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		public PrioritySet(int index)
		{
			int offset = index * 3 + 0xD0A40;
			MainscreenL1 = Bits.GetBit(rom, offset, 0);
			MainscreenL2 = Bits.GetBit(rom, offset, 1);
			SubscreenL1 = Bits.GetBit(rom, offset + 1, 0);
			SubscreenL2 = Bits.GetBit(rom, offset + 1, 1);
			SubscreenL3 = Bits.GetBit(rom, offset + 1, 2);
			SubscreenOBJ = Bits.GetBit(rom, offset + 1, 4);
			ColorMathL1 = Bits.GetBit(rom, offset + 2, 0);
			ColorMathL2 = Bits.GetBit(rom, offset + 2, 1);
			ColorMathBG = Bits.GetBit(rom, offset + 2, 5);
			ColorMathHalfIntensity = (rom[offset + 2] >> 6) & 1;
			ColorMathMinusSubscreen = rom[offset + 2] >> 7;
		}
	}
}
