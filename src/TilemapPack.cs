using System;
using System.Collections.Generic;

namespace MAPJESTER
{
	/// <summary>
	/// A tilemap pack in the list 0xB0B0A-0xB49DC: the L1 and L2 tilemap addresses (24-bit SNES),
	/// the map's width and height in tiles, then the L1 tilemod count and its 6-byte tilemods, then
	/// the L2 count and its tilemods.
	/// </summary>
	public class TilemapPack
	{
		#region Fields

		public int Offset;
		public int L1_offset { get; set; }
		public int L2_offset { get; set; }
		public int MapWidth { get; set; }
		public int MapHeight { get; set; }
		public List<Tilemod> L1_mods = new List<Tilemod>();
		public List<Tilemod> L2_mods = new List<Tilemod>();
		public Tilemod CurrentTilemod { get; set; }

		/// <summary>
		/// The bytes this pack takes in the list.
		/// </summary>
		public int Size { get { return 10 + (L1_mods.Count + L2_mods.Count) * 6; } }

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		#endregion

		public TilemapPack(int offset)
		{
			Offset = offset;
			Disassemble();
		}

		#region IO

		private void Disassemble()
		{
			L1_offset = Bits.GetInt24(rom, Offset);
			L2_offset = Bits.GetInt24(rom, Offset + 3);
			MapWidth = rom[Offset + 6];
			MapHeight = rom[Offset + 7];
			int offset = Offset + 8;
			for (int count = rom[offset++]; count > 0; count--, offset += 6)
				L1_mods.Add(new Tilemod(offset, 0));
			for (int count = rom[offset++]; count > 0; count--, offset += 6)
				L2_mods.Add(new Tilemod(offset, 1));
		}

		/// <summary>
		/// Writes the pack and its tilemods back to the ROM.
		/// </summary>
		public void Assemble()
		{
			rom[Offset] = (byte)L1_offset;
			Bits.SetShort(rom, Offset + 1, L1_offset >> 8);
			rom[Offset + 3] = (byte)L2_offset;
			Bits.SetShort(rom, Offset + 4, L2_offset >> 8);
			rom[Offset + 6] = (byte)MapWidth;
			rom[Offset + 7] = (byte)MapHeight;
			int offset = Offset + 8;
			rom[offset++] = (byte)L1_mods.Count;
			foreach (Tilemod tilemod in L1_mods)
				tilemod.Assemble();
			offset += L1_mods.Count * 6;
			rom[offset] = (byte)L2_mods.Count;
			foreach (Tilemod tilemod in L2_mods)
				tilemod.Assemble();
		}

		#endregion
	}
}
