/*
 * Checks on the image TestRom builds that the program's readers turn ROM bytes into the expected
 * tiles, tilemap pixels, exits, NPCs and tilemods, and that Assemble writes back the bytes it
 * read. Expected values come from TestRom's constants and helpers, not from literal colours. The
 * tests that read the image call TestRom.Open first, which loads it into the shared Model.ROM that
 * every reader here takes its bytes from. The two compression tests build their own arrays and
 * check that Comp's compressor and decompressors agree, and that Model.Compress refuses a block
 * larger than its room.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MAPJESTER;
using Xunit;

namespace MapJester.Tests
{
	public class DecodeTests
	{
		/// <summary>
		/// Averages two colours channel by channel, halving each before adding so no sum passes
		/// 255. For example, reds of 200 and 101 give 100 + 50 = 150, because each halving drops
		/// the low bit.
		/// </summary>
		private static int Blend(int a, int b)
		{
			Color x = Color.FromArgb(a), y = Color.FromArgb(b);
			return Color.FromArgb(x.R / 2 + y.R / 2, x.G / 2 + y.G / 2, x.B / 2 + y.B / 2).ToArgb();
		}

		private static LocationTilemap Tilemap(Location location)
		{
			return new LocationTilemap(location, new Tileset(location, Model.PaletteSets[location.PaletteSetIndex]), null);
		}

		[Fact]
		public void TilesetAndTilemapGiveTheExpectedPixels()
		{
			TestRom.Open();
			State state = State.Instance;
			// These flags live on the shared State.Instance and stay set after the test; TileMods
			// off keeps the pixels to the plain tilemaps.
			state.Layer1 = state.Layer2 = state.Priority1 = state.BG = true;
			state.TileMods = false;
			Location location = Model.Locations[0];
			Tileset tileset = new Tileset(location, Model.PaletteSets[location.PaletteSetIndex]);
			const int set = TestRom.PaletteSet0;

			// L1 tile 5: subtile 0 mirrored, subtile 2 inverted; L2 tile 3 comes from graphics block 1.
			Tile tile = tileset.Tilesets_tiles[0][5];
			// Pixel 0 of a mirrored subtile comes from the other end of its row, which is why the
			// expected source pixel is 7 and not 0.
			Assert.Equal(TestRom.Colour(set, 2, TestRom.Pixel(2, 7, 0)), tile.Subtiles[0].Pixels[0]);
			Assert.Equal(0, tile.Subtiles[2].Pixels[7]);
			// Subtiles are 8 pixels wide here, so index 9 is row 1, column 1, matching the source
			// pixel (1, 1).
			Assert.Equal(TestRom.Colour(set, 4, TestRom.Pixel(4, 1, 1)), tileset.Tilesets_tiles[1][3].Subtiles[0].Pixels[9]);

			int[] pixels = new LocationTilemap(location, tileset, null).Pixels;
			// The map image is 1024 pixels wide and stored row by row, so at(0, 16) reads index 16
			// * 1024 = 16384.
			Func<int, int, int> at = (x, y) => pixels[y * 1024 + x];
			// Row 0 has no L2: tile 1, then tile 2 and the same tile mirrored.
			Assert.Equal(TestRom.Colour(set, 1, 1), at(0, 0));
			// Tile 2 starts at x 32 and its mirrored copy at x 48, so x 63, the copy's last
			// column, shows tile 2's first column.
			Assert.Equal(TestRom.Colour(set, 2, 3), at(32, 0));
			Assert.Equal(TestRom.Colour(set, 2, 1), at(48, 0));
			Assert.Equal(TestRom.Colour(set, 2, 3), at(63, 0));
			// The bottom-right pixel of tile 2 and the bottom-left pixel of its mirror agree, as
			// mirroring requires.
			Assert.Equal(0, at(32 + 15, 15));
			Assert.Equal(0, at(48, 15));
			// Tile (0,1): L1's priority-1 top shows over L2's priority-1 tile, blended with the L2
			// subscreen; L1's priority-0 bottom is under it.
			Assert.Equal(Blend(TestRom.Colour(set, 3, 2), TestRom.Colour(set, 5, 5)), at(0, 16));
			// y 24 is the bottom half of tile row 1, where L1 is priority 0, so L2's colour shows
			// alone.
			Assert.Equal(TestRom.Colour(set, 5, 5), at(0, 24));
			// Row 2: L1 over L2, both priority 0, blended at half intensity.
			Assert.Equal(Blend(TestRom.Colour(set, 1, 1), TestRom.Colour(set, 4, 5)), at(0, 32));
		}

		[Fact]
		public void ExitPackFindsTheExitsOnExitTilesAndTheirDestinations()
		{
			TestRom.Open();
			Location location = Model.Locations[0];
			// The exit pack index is relative to 0xB0000.
			ExitPack exits = new ExitPack(location.ExitPackIndex + 0xB0000, Tilemap(location), new SoliditySet(location.TilesetPackIndex));

			Assert.Equal(TestRom.Entrance0, exits.Entrance);
			Assert.Equal(TestRom.UpperBits0, exits.UpperBits);
			Assert.Equal(TestRom.Exits0, exits.Exits.Select(e => new Point(e.X, e.Y)));
			Assert.Equal(new[] { 5, 6, 7 }, exits.Exits.Select(e => e.Number));
			Assert.Equal(new[] { true, true, false }, exits.Exits.Select(e => e.ExitField));
			Assert.Equal(2, exits.Exits[1].Function);
			Assert.True(exits.Exits[2].D15);
			Exit exit = exits.Exits[0];
			// The destination's fields are compared in the order Destination, DstX, DstY, DstF.
			Assert.Equal(TestRom.Destination5, new int[] { exit.Destination, exit.DstX, exit.DstY, exit.DstF });
		}

		[Fact]
		public void NpcMapAndTilemodReadWhatWasWritten()
		{
			TestRom.Open();
			NPC npc = Model.Locations[0].NPCMap.Npcs.Single();
			// The casts to int are needed because a boxed byte or short never equals a boxed int,
			// so Assert.Equal on object arrays would fail.
			Assert.Equal(new object[] { 0x7E0034, 1, 2, 7, false, true, true, 0x1234, 5, 9, 1, 2, 0x3C },
				new object[] { npc.MemoryAddress, (int)npc.MemoryMax, (int)npc.MemoryMin, (int)npc.NPCPack, npc.Monster, npc.UseSprite,
					npc.EventsOn, (int)npc.Script, (int)npc.X[0], (int)npc.Y[0], (int)npc.F[0], (int)npc.Palette[0], (int)npc.Sprite });
			NPC monster = Model.Locations[1].NPCMap.Npcs.Single();
			Assert.True(monster.Monster);
			Assert.Equal(12, monster.Level);
			// Active holds one flag for each of the monster's three slots; index 1 below is the
			// second slot.
			Assert.Equal(new[] { true, true, false }, monster.Active);
			Assert.Equal(new object[] { 20, 21, 2, 3 }, new object[] { (int)monster.X[1], (int)monster.Y[1], (int)monster.F[1], (int)monster.Palette[1] });

			Location location = Model.Locations[0];
			Tilemod tilemod = location.TilemapPack.L1_mods.Single();
			Assert.Empty(location.TilemapPack.L2_mods);
			Assert.Equal(new[] { 0x7E2F12, 1, 3, 2, 1, 2, 2, TestRom.TilemodTilemap + 0xC00000 }, new[] { tilemod.MemoryAddress,
				tilemod.MemoryMin, tilemod.MemoryMax, tilemod.X, tilemod.Y, tilemod.Width, tilemod.Height, tilemod.TilemapOffset });
			// Applied, the tilemod's own tilemap replaces the 2x2 tiles at (2,1).
			State.Instance.TileMods = true;
			// Setting CurrentTilemod together with TileMods makes the tilemap built next apply
			// this tilemod; the finally block clears both so later tests on the shared model see
			// the plain map.
			location.TilemapPack.CurrentTilemod = tilemod;
			try
			{
				byte[] l1 = Tilemap(location).Tilemaps_Bytes[0];
				// With a row 64 tiles wide and 2 bytes a tile, tile (x, y) sits at (y * 64 + x) *
				// 2: (2,1) is 132, (3,1) is 134, (2,2) is 260 and (3,2) is 262.
				Assert.Equal(TestRom.TilemodWords, new[] { (1 * 64 + 2) * 2, (1 * 64 + 3) * 2, (2 * 64 + 2) * 2, (2 * 64 + 3) * 2 }.Select(i => (int)Bits.GetShort(l1, i)));
			}
			finally
			{
				State.Instance.TileMods = false;
				location.TilemapPack.CurrentTilemod = null;
			}
		}

		[Fact]
		public void AssembleWritesBackTheBytesRead()
		{
			TestRom.Open();
			Location location = Model.Locations[1];
			Assert.Equal(new[] { TestRom.TilemapPack1, TestRom.PaletteSet1, TestRom.ColorSwitch1, TestRom.NPCMap1 },
				new[] { location.TilemapPack.Offset, location.PaletteSetIndex, location.SpriteColorSwitch, location.NPCMap.Offset });
			Assert.Equal(new[] { false, true, false, true, false, false, false, true }, new[] { location.B5b0, location.B5b1,
				location.B5b2, location.B5b3, location.DisableL1, location.B5b5, location.B5b6, location.UseWindDrum });
			TilemapPack pack = Model.Locations[0].TilemapPack;
			PaletteSet paletteSet = Model.PaletteSets[TestRom.PaletteSet0];
			// Pairs of start and length: location 1's 10-byte header (headers are 10 bytes apart),
			// location 0's 16-byte tilemap pack (10 bytes plus one 6-byte tilemod), 2 bytes of the
			// tilemod's tilemap, and the 256-byte palette set.
			int[] regions = { 0xB73DC + 10, 10, TestRom.TilemapPack0, 16, TestRom.TilemodTilemap, 2, 0xD0000 + TestRom.PaletteSet0 * 256, 256 };
			List<byte[]> read = new List<byte[]>();
			for (int i = 0; i < regions.Length; i += 2)
			{
				read.Add(Bits.GetBytes(Model.ROM, regions[i], regions[i + 1]));
				// Each region is saved and then zeroed, so the comparison passes only if Assemble
				// rewrites every byte.
				Array.Clear(Model.ROM, regions[i], regions[i + 1]);
			}

			location.Assemble();
			pack.Assemble();
			paletteSet.Assemble();
			for (int i = 0; i < regions.Length; i += 2)
				Assert.Equal(read[i / 2], Bits.GetBytes(Model.ROM, regions[i], regions[i + 1]));
		}

		[Fact]
		public void CompRoundTripsAndReadsABlockMadeByHand()
		{
			// 3 literal bytes, a 5-byte copy from 3 back, a 3-byte copy from 1 back (overlapping).
			byte[] block = { 11, 0, 0x02, (byte)'A', (byte)'B', (byte)'C', 0x82, 0x02, 0x80, 0x00, 0x55 };
			// Traced: ABC, then 5 bytes from 3 back give ABCABCAB, then 3 bytes from 1 back give
			// BBB; the block opens with 11, 0 and decodes to 11 bytes.
			Assert.Equal("ABCABCABBBB", new string(Comp.DecompressSD3_SOLIDITY(block, 0).Select(b => (char)b).ToArray()));
			// The trailing 0x55 lies outside the block, so its size is 10 of the array's 11 bytes.
			Assert.Equal(10, Comp.BlockSize(block, 0));

			Random random = new Random(3);
			byte[] noise = new byte[700];
			random.NextBytes(noise);
			// Bytes 700 to 999 stay zero and 1000 to 1499 cycle 0 to 6, giving the 800 repeated
			// bytes.
			byte[] data = new byte[1500];
			noise.CopyTo(data, 0);
			for (int i = 1000; i < data.Length; i++)
				data[i] = (byte)(i % 7);
			block = Comp.Compress(data);
			Assert.Equal(data, Comp.DecompressSD3_TILESETS(block, 0));
			// A freshly compressed block's size equals its array length, so Compress adds no
			// padding.
			Assert.Equal(block.Length, Comp.BlockSize(block, 0));
			// The 800 repeated bytes take a few commands.
			Assert.True(block.Length < 760);
			// Noise compresses to no more than its bytes as literal commands.
			Assert.True(Comp.Compress(noise).Length <= 2 + 700 + 6);

			// A larger room is filled exactly, up to two bytes a byte: copies give up their bytes
			// down to the last three, and runs of more than 128 bytes are split.
			byte[] mixed = new byte[400];
			for (int i = 0; i < mixed.Length; i++)
				mixed[i] = i < 150 ? noise[i] : i < 250 ? (byte)(i % 3) : i < 280 ? (byte)0 : noise[i];
			foreach (byte[] test in new[] { new byte[64], mixed })
			{
				int smallest = Comp.Compress(test).Length;
				// The loop runs 2 past the cap of 2 + 2n, so for 64 bytes rooms 129 to 132 also
				// show that extra room beyond 130 is left unused.
				for (int room = smallest; room <= 2 + 2 * test.Length + 2; room++)
				{
					block = Comp.Compress(test, room);
					Assert.Equal(Math.Min(room, 2 + 2 * test.Length), block.Length);
					Assert.Equal(test, Comp.DecompressSD3_TILESETS(block, 0));
				}
			}
		}

		[Fact]
		public void ModelCompressWritesOnlyABlockThatFits()
		{
			byte[] data = new byte[300];
			new Random(5).NextBytes(data);
			byte[] dest = new byte[1000];
			int size = 0;
			// Going by the asserts, the block goes at 100 and 300 is where its room ends; 250
			// random bytes need more than those 200 bytes, so a message appears and size comes
			// back as the size needed.
			List<string> shown = Dialogs.Answer(() => size = Model.Compress(data, dest, true, 100, 300, 250, "L2 tilemap"), DialogResult.OK);
			Assert.Contains("L2 tilemap", Assert.Single(shown));
			// A refused block leaves dest untouched.
			Assert.All(dest, b => Assert.Equal(0, b));

			// Ending the room at 100 + size fits exactly, and no dialog is expected.
			Assert.Empty(Dialogs.Answer(() => Model.Compress(data, dest, true, 100, 100 + size, 250, "L2 tilemap")));
			Assert.Equal(data.Take(250), Comp.DecompressSD3_SOLIDITY(dest, 100));
			Assert.Equal(size, Comp.BlockSize(dest, 100));
		}
	}
}
