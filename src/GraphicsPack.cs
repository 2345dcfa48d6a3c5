using System;
using System.Collections.Generic;

namespace MAPJESTER
{
	/// <summary>
	/// A graphics pack in the list 0xC1000-0xC189A: 16-bit graphics indexes ended by 0xFFFF.
	/// 0xFFFE marks an empty slot.
	/// </summary>
	public class GraphicsPack
	{
		public int Offset;
		public List<ushort> Graphics_indexes = new List<ushort>();

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		public GraphicsPack(int offset)
		{
			Disassemble(ref offset);
		}

		/// <summary>
		/// Moves offset past the pack's 0xFFFF, so packs stored one after another are read in turn.
		/// </summary>
		public GraphicsPack(ref int offset)
		{
			Disassemble(ref offset);
		}

		private void Disassemble(ref int offset)
		{
			Offset = offset;
			for (; Bits.GetShort(rom, offset) != 0xFFFF; offset += 2)
				Graphics_indexes.Add(Bits.GetShort(rom, offset));
			offset += 2;
		}
	}
}
