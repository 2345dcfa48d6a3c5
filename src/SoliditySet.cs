using System;

namespace MAPJESTER
{
	/// <summary>
	/// The solidity of the L1 and L2 tilesets of a tileset pack: 256 tiles a layer, one byte a
	/// tile, read through the 16-bit pointers (relative to 0xC0000) at 0xD01B0 and 0xD0240.
	/// </summary>
	public class SoliditySet
	{
		public SolidityTile[][] Tileset_tiles = new SolidityTile[2][];

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		public SoliditySet(int index)
		{
			TilesetPack tilesetPack = Model.TilesetPacks[index];
			Tileset_tiles[0] = Disassemble(Bits.GetShort(rom, tilesetPack.TilesetL1 * 2 + 0xD01B0) + 0xC0000);
			Tileset_tiles[1] = Disassemble(Bits.GetShort(rom, tilesetPack.TilesetL2 * 2 + 0xD0240) + 0xC0000);
		}

		private SolidityTile[] Disassemble(int offset)
		{
			byte[] bytes = Comp.DecompressSD3_SOLIDITY(rom, offset);
			SolidityTile[] tiles = new SolidityTile[256];
			for (int i = 0; i < tiles.Length; i++)
			{
				tiles[i] = new SolidityTile();
				tiles[i].Exit = (bytes[i] & 0x80) == 0x80;
			}
			return tiles;
		}
	}

	/// <summary>
	/// One tile's solidity byte; bit 7 marks an exit.
	/// </summary>
	public class SolidityTile
	{
		public bool Exit;
	}
}
