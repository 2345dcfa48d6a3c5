using System;
using System.Drawing;
using System.IO;
using System.Text;
using MAPJESTER;

namespace MapJester.Tests
{
	/// <summary>
	/// Builds a small headerless image (0x300000 bytes) with two locations at design.md's offsets
	/// and opens it through the main window. Every header copies location 0's except location 1's.
	/// Blocks marked "loose" are stored as plain literal commands, so any edit of the same size
	/// fits when written back in place (Comp.Compress is never longer); blocks marked "tight" are
	/// Comp.Compress output, so an edit that makes them less repetitive does not fit. Each block
	/// also has free room after it (up to the next address named here).
	/// </summary>
	public static class TestRom
	{
		public const string Title = "MAP JESTER TEST";
		public const string GameCode = "AMJT";

		// Location headers (0xB73DC + n*10): tilemap pack, tileset pack 0, palette set, sprite colour switch, flags, exit pack, NPC map.
		public const int PaletteSet0 = 16, PaletteSet1 = 17; // palette set indexes of locations 0 and 1
		public const int ColorSwitch0 = 3, ColorSwitch1 = 5; // sprite colour switch bytes
		public const int Flags0 = 0x21, Flags1 = 0x8A; // byte 5: location 0 B5b0+B5b5, location 1 B5b1+B5b3+UseWindDrum
		public const int TilemapPack0 = 0xB0B0A, TilemapPack1 = 0xB0B1A; // the first two packs of the list
		public const int Width0 = 8, Height0 = 6, Width1 = 5, Height1 = 4; // map sizes in tiles
		public const int L1Tilemap0 = 0x1E0000, L2Tilemap0 = 0x1E0400; // location 0: L1 loose, L2 tight
		public const int L1Tilemap1 = 0x1E0800, L2Tilemap1 = 0x1E0C00, EmptyTilemap = 0x1E1000; // location 1 (tight); the other packs' 0x0 map
		public const int ExitPack0 = 0xB0100, ExitPack1 = 0xB0200; // exit packs (pointer + 0xB0000)
		public const int NPCMap0 = 0xC6162, NPCMap1 = 0xC616C; // the first two NPC maps of the list

		// Tileset pack 0 (0xD0750): TilesetL1 0, TilesetL2 1, animation 0, priority set 2, graphics pack 0xC1000.
		public const int PrioritySet = 2; // main L1+L2, sub L2, colour math on L1 at half intensity
		public const int L1Tileset = 0xD8000, L2Tileset = 0xD8C00; // L1 loose, L2 tight
		public const int L1Solidity = 0xC2000, L2Solidity = 0xC2200; // exit bit on L1 tile 4 and L2 tile 3
		public const int GraphicsPack = 0xC1000, Graphics0 = 0xD9000, Graphics1 = 0xD9200; // pack {0, 0xFFFE, 1}; block 0 loose, 1 tight

		// Tile words of the two tilesets, [tile][subtile]; graphic 0x80+n is Graphic n (block 0 is copied to 0x1000).
		public static readonly int[][] L1Tiles = {
			new[] { 0, 0, 0, 0 }, // 0: transparent
			new[] { 0x0480, 0x0480, 0x0480, 0x0480 }, // 1: graphic 0, palette 1
			new[] { 0x0882, 0x0880, 0x0881, 0x0882 }, // 2: graphics 2, 0, 1, 2, palette 2 (asymmetric)
			new[] { 0x2C81, 0x2C81, 0x0C80, 0x0C80 }, // 3: palette 3, top subtiles priority 1
			new[] { 0x0481, 0x0481, 0x0481, 0x0481 }, // 4: exit tile, graphic 1, palette 1
			new[] { 0x4882, 0x0882, 0x8882, 0x0882 }, // 5: graphic 2, palette 2; subtile 0 mirrored, 2 inverted
		};
		public static readonly int[][] L2Tiles = {
			new[] { 0, 0, 0, 0 },
			new[] { 0x1083, 0x1083, 0x1083, 0x1083 }, // 1: graphic 3, palette 4
			new[] { 0x3483, 0x3483, 0x3483, 0x3483 }, // 2: graphic 3, palette 5, priority 1
			new[] { 0x1084, 0x1084, 0x1084, 0x1084 }, // 3: exit tile, graphic 4 (block 1), palette 4
		};

		// Tilemap words row by row (bit 14 mirror, bit 15 invert).
		public static readonly int[] L1Map0 = Map(Width0, Height0, new[] { 1, 1, 2, 0x4002, 5, 0, 0, 0, 3, 3, 4, 1, 1, 1, 4, 0 }, 1);
		public static readonly int[] L2Map0 = Map(Width0, Height0, new[] { 0, 0, 0, 0, 0, 0, 0, 0, 2, 1, 0, 0, 0, 0, 0, 3 }, 1);
		public static readonly int[] L1Map1 = Map(Width1, Height1, new[] { 5, 5, 5, 5, 5, 1, 1, 1, 1, 1, 5, 5, 5, 5, 5, 1, 1, 1, 1, 4 }, 0);
		public static readonly int[] L2Map1 = Map(Width1, Height1, new int[0], 1);
		public static readonly Point[] Exits0 = { new Point(2, 1), new Point(6, 1), new Point(7, 1) }; // L1, L1, L2 exit tiles of location 0
		public static readonly int[] ExitWords0 = { 0x4005, 0x5006, 0x8007 }; // exit field+dest 5; exit field+function 2+dest 6; D15+number 7
		public const int Entrance0 = 0x123, UpperBits0 = 0xA, Entrance1 = 0x045, UpperBits1 = 3; // exit pack headers
		public static readonly Point Exit1 = new Point(4, 3); // location 1's one exit tile (L1)
		public const int ExitWord1 = 0x4006; // its word: exit field, destination 6

		// Destinations (0xB49DC + n*4): n => Dst, X, Y, F.
		public static readonly int[] Destination5 = { 1, 3, 4, 2 }, Destination6 = { 0, 10, 12, 1 };

		// L1 tilemod of pack 0 (6 bytes at 0xB0B13): address 0x7E2F12, min 1, max 3, at (2,1), 2x2 tiles, its tilemap at 0x250100 (SNES 0xE50100).
		public const int Tilemod = 0xB0B13, TilemodTilemap = 0x250100;
		public static readonly int[] TilemodWords = { 5, 0x4005, 1, 3 };

		// NPC map 0: a plain NPC with sprite: address 0x7E0034, max 1, min 2, pack 7, sprite+events, script 0x1234, X 5 F 1, Y 9 palette 2, sprite 0x3C.
		public static readonly byte[] Npc0 = { 0x34, 0x21, 0x07, 0xA0, 0x34, 0x12, 0x45, 0x89, 0x3C };
		// NPC map 1: a monster: address 0x7E0040, pack 3, script 0x42, level 12, slots (X 10 Y 11 F 0 pal 1) and (X 20 Y 21 F 2 pal 3).
		public static readonly byte[] Monster1 = { 0x40, 0x00, 0x03, 0x0F, 0x42, 0x00, 0x0C, 0x0A, 0x4B, 0x94, 0xD5, 0xFF };

		/// <summary>
		/// Colour index (x, y) of graphic n (0-4): 1; 2; 3 left, 4 top right, 0 bottom right; 5; 6.
		/// </summary>
		public static int Pixel(int n, int x, int y)
		{
			return n == 2 ? (x < 4 ? 3 : y < 4 ? 4 : 0) : n < 2 ? n + 1 : n + 2;
		}

		/// <summary>
		/// The ARGB of colour c of palette p of set 16 or 17 (each colour of a set is distinct).
		/// </summary>
		public static int Colour(int set, int p, int c)
		{
			int bgr = Bgr(set, p, c);
			return Color.FromArgb((bgr & 31) << 3, (bgr >> 5 & 31) << 3, (bgr >> 10) << 3).ToArgb();
		}

		private static int Bgr(int set, int p, int c)
		{
			return set == PaletteSet0 ? 2 * c | 4 * p << 5 | 31 - 2 * c << 10 : 31 - 2 * c | 4 * p << 5 | 2 * c << 10;
		}

		public static byte[] Build()
		{
			byte[] rom = new byte[0x300000];
			Encoding.ASCII.GetBytes(Title.PadRight(0x15)).CopyTo(rom, 0xFFC0);
			Encoding.ASCII.GetBytes(GameCode).CopyTo(rom, 0xFFB2);
			for (int i = 0; i < 0x45A; i++)
			{
				if (i == 1)
					Put(rom, 0xB73DC + 10, TilemapPack1, TilemapPack1 >> 8, 0, PaletteSet1, ColorSwitch1, Flags1, ExitPack1, ExitPack1 >> 8, NPCMap1, NPCMap1 >> 8);
				else
					Put(rom, 0xB73DC + i * 10, TilemapPack0, TilemapPack0 >> 8, 0, PaletteSet0, ColorSwitch0, Flags0, ExitPack0, ExitPack0 >> 8, NPCMap0, NPCMap0 >> 8);
			}

			// Tilemap packs, then the rest of the list as 0x0 maps with no tilemods.
			Put(rom, TilemapPack0, 0, 0, 0xDE, 0, 4, 0xDE, Width0, Height0, 1, 0x12, 0x13, 0x42, 0x41, 0x00, 0x01, 0);
			Put(rom, TilemapPack1, 0, 8, 0xDE, 0, 0xC, 0xDE, Width1, Height1, 0, 0);
			for (int i = TilemapPack1 + 10; i < 0xB49DC; i += 10)
				Put(rom, i, 0, 0x10, 0xDE, 0, 0x10, 0xDE);
			Tilemap(rom, L1Tilemap0, Width0, L1Map0, true);
			Tilemap(rom, L2Tilemap0, Width0, L2Map0, false);
			Tilemap(rom, L1Tilemap1, Width1, L1Map1, false);
			Tilemap(rom, L2Tilemap1, Width1, L2Map1, false);
			Tilemap(rom, EmptyTilemap, 0, new int[0], false);
			Tilemap(rom, TilemodTilemap, 2, TilemodWords, false);

			// Tileset pack 0, the tileset and solidity pointers, the graphics pack and its blocks.
			Put(rom, 0xD0750, 0, 1, 0, PrioritySet, 0, 0x00, 0x10);
			Put(rom, 0xD0A40 + PrioritySet * 3, 0x03, 0x02, 0x41);
			Put(rom, 0xD0000, 0x00, 0x80, 0xCD);
			// L2 pointers 0 and 1 both name the L2 tileset, so tileset packs 1 and on (all zero) decode.
			Put(rom, 0xD00D8, 0x00, 0x8C, 0xCD, 0x00, 0x8C, 0xCD);
			Put(rom, 0xD01B0, 0x00, 0x20);
			Put(rom, 0xD0242, 0x00, 0x22);
			Put(rom, 0xD02D0, 0x00, 0x90, 0xCD, 0x00, 0x92, 0xCD);
			Put(rom, 0xCFC00, 0x00, 0xFE);
			rom[0xCFE00] = 0xFF;
			Block(rom, L1Tileset, Tiles(L1Tiles), true);
			Block(rom, L2Tileset, Tiles(L2Tiles), false);
			byte[] solidity = new byte[256];
			solidity[4] = 0x80;
			solidity[1] = 0x01;
			Block(rom, L1Solidity, solidity, false);
			solidity[4] = 0;
			solidity[3] = 0x80;
			Block(rom, L2Solidity, solidity, false);
			for (int i = GraphicsPack; i < 0xC189A; i++)
				rom[i] = 0xFF;
			Put(rom, GraphicsPack, 0, 0, 0xFE, 0xFF, 1, 0);
			byte[] graphics = new byte[5 * 32];
			for (int n = 0; n < 5; n++)
				for (int y = 0; y < 8; y++)
					for (int x = 0; x < 8; x++)
						for (int plane = 0; plane < 4; plane++)
							graphics[n * 32 + plane / 2 * 16 + y * 2 + plane % 2] |= (byte)((Pixel(n, x, y) >> plane & 1) << 7 - x);
			Block(rom, Graphics0, Bits.GetBytes(graphics, 0, 4 * 32), true);
			Block(rom, Graphics1, Bits.GetBytes(graphics, 4 * 32, 32), false);

			// Palette sets 16 and 17.
			for (int set = PaletteSet0; set <= PaletteSet1; set++)
				for (int p = 0; p < 8; p++)
					for (int c = 0; c < 16; c++)
						Bits.SetShort(rom, 0xD0000 + set * 8 * 32 + p * 32 + c * 2, Bgr(set, p, c));

			// NPC maps (the rest of the list is empty maps), exit packs and destinations.
			for (int i = NPCMap0; i < 0xCE20E; i++)
				rom[i] = 0xFF;
			Npc0.CopyTo(rom, NPCMap0);
			Monster1.CopyTo(rom, NPCMap1);
			Put(rom, ExitPack0, Entrance0, UpperBits0 << 4 | Entrance0 >> 8);
			for (int i = 0; i < ExitWords0.Length; i++)
				Bits.SetShort(rom, ExitPack0 + 2 + i * 2, ExitWords0[i]);
			Put(rom, ExitPack1, Entrance1, UpperBits1 << 4 | Entrance1 >> 8, ExitWord1, ExitWord1 >> 8);
			Put(rom, 0xB49DC + 5 * 4, Destination5[1], Destination5[2] | Destination5[3] << 6, Destination5[0], 0);
			Put(rom, 0xB49DC + 6 * 4, Destination6[1], Destination6[2] | Destination6[3] << 6, Destination6[0], 0);
			return rom;
		}

		/// <summary>
		/// Writes Build() to a new temp .smc file, opens it as File > Open does and returns its path.
		/// </summary>
		public static string Open()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".smc");
			File.WriteAllBytes(path, Build());
			using (MainWindow window = new MainWindow())
				window.OpenMRUFile(path);
			return path;
		}

		private static void Put(byte[] rom, int offset, params int[] bytes)
		{
			for (int i = 0; i < bytes.Length; i++)
				rom[offset + i] = (byte)bytes[i];
		}

		/// <summary>
		/// The given first rows, then rows of tile fill up to the map's height.
		/// </summary>
		private static int[] Map(int width, int height, int[] rows, int fill)
		{
			int[] map = new int[width * height];
			for (int i = 0; i < map.Length; i++)
				map[i] = i < rows.Length ? rows[i] : fill;
			return map;
		}

		private static byte[] Tiles(int[][] tiles)
		{
			byte[] words = new byte[256 * 8];
			for (int t = 0; t < tiles.Length; t++)
				for (int s = 0; s < 4; s++)
					Bits.SetShort(words, t * 8 + s * 2, tiles[t][s]);
			return words;
		}

		private static void Tilemap(byte[] rom, int offset, int width, int[] words, bool loose)
		{
			byte[] bytes = new byte[words.Length * 2];
			for (int i = 0; i < words.Length; i++)
				Bits.SetShort(bytes, i * 2, words[i]);
			Put(rom, offset, width, width == 0 ? 0 : words.Length / width);
			Block(rom, offset + 2, bytes, loose);
		}

		/// <summary>
		/// A loose block is the data as literal commands; else Comp.Compress's block.
		/// </summary>
		private static void Block(byte[] rom, int offset, byte[] data, bool loose)
		{
			if (!loose)
			{
				Comp.Compress(data).CopyTo(rom, offset);
				return;
			}
			Bits.SetShort(rom, offset, data.Length);
			offset += 2;
			for (int i = 0; i < data.Length; i += 128)
			{
				int length = Math.Min(128, data.Length - i);
				rom[offset++] = (byte)(length - 1);
				Buffer.BlockCopy(data, i, rom, offset, length);
				offset += length;
			}
		}
	}
}
