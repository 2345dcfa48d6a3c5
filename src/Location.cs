using System;

namespace MAPJESTER
{
	/// <summary>
	/// A location's 10-byte header at 0xB73DC + index * 10: its tilemap pack, tileset pack,
	/// palette set, sprite colour switch, flags, exit pack and NPC map.
	/// </summary>
	public class Location
	{
		#region Fields

		private int index;
		private int tilemapPackPointer;

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		/// <summary>
		/// The exit pack pointer, relative to 0xB0000.
		/// </summary>
		public int ExitPackIndex { get; set; }

		/// <summary>
		/// The tilemap pack pointer, relative to 0xB0000. Setting it takes the pack that starts
		/// there in Model.TilemapPacks (null when none does).
		/// </summary>
		public int TilemapPackPointer
		{
			get { return tilemapPackPointer; }
			set
			{
				tilemapPackPointer = value;
				TilemapPack = Model.GetTilemapPack(value + 0xB0000);
			}
		}
		public int TilesetPackIndex { get; set; }
		public int PaletteSetIndex { get; set; }

		/// <summary>
		/// The NPC map pointer, relative to 0xC0000.
		/// </summary>
		public int NPCMapIndex { get; set; }
		public NPCMap NPCMap { get; set; }
		public TilemapPack TilemapPack { get; set; }
		public bool DisableL1 { get; set; }
		public byte SpriteColorSwitch { get; set; }

		/// <summary>
		/// Bits 0-3, 5, 6 and 7 of byte 5 (bit 4 is DisableL1).
		/// </summary>
		public bool B5b0, B5b1, B5b2, B5b3, B5b5, B5b6, UseWindDrum;

		#endregion

		public Location(int index)
		{
			this.index = index;
			Disassemble();
		}

		#region IO

		private void Disassemble()
		{
			int offset = index * 10 + 0xB73DC;
			TilemapPackPointer = Bits.GetShort(rom, offset);
			TilesetPackIndex = rom[offset + 2];
			PaletteSetIndex = rom[offset + 3];
			SpriteColorSwitch = rom[offset + 4];
			B5b0 = Bits.GetBit(rom, offset + 5, 0);
			B5b1 = Bits.GetBit(rom, offset + 5, 1);
			B5b2 = Bits.GetBit(rom, offset + 5, 2);
			B5b3 = Bits.GetBit(rom, offset + 5, 3);
			DisableL1 = Bits.GetBit(rom, offset + 5, 4);
			B5b5 = Bits.GetBit(rom, offset + 5, 5);
			B5b6 = Bits.GetBit(rom, offset + 5, 6);
			UseWindDrum = Bits.GetBit(rom, offset + 5, 7);
			ExitPackIndex = Bits.GetShort(rom, offset + 6);
			NPCMapIndex = Bits.GetShort(rom, offset + 8);
			// Locations that share a map share its object; a map outside the list is read alone.
			NPCMap = Model.GetNPCMap(NPCMapIndex + 0xC0000) ?? new NPCMap(NPCMapIndex + 0xC0000);
		}

		/// <summary>
		/// Writes the header back to the ROM.
		/// </summary>
		public void Assemble()
		{
			int offset = index * 10 + 0xB73DC;
			Bits.SetShort(rom, offset, tilemapPackPointer);
			rom[offset + 2] = (byte)TilesetPackIndex;
			rom[offset + 3] = (byte)PaletteSetIndex;
			rom[offset + 4] = SpriteColorSwitch;
			Bits.SetBit(rom, offset + 5, 0, B5b0);
			Bits.SetBit(rom, offset + 5, 1, B5b1);
			Bits.SetBit(rom, offset + 5, 2, B5b2);
			Bits.SetBit(rom, offset + 5, 3, B5b3);
			Bits.SetBit(rom, offset + 5, 4, DisableL1);
			Bits.SetBit(rom, offset + 5, 5, B5b5);
			Bits.SetBit(rom, offset + 5, 6, B5b6);
			Bits.SetBit(rom, offset + 5, 7, UseWindDrum);
			Bits.SetShort(rom, offset + 6, ExitPackIndex);
			Bits.SetShort(rom, offset + 8, NPCMapIndex);
		}

		#endregion
	}
}
