/*
 * Checks the map editor against a test ROM by building the location-0 tileset, tilemap, solidity
 * set and tileset editor as the form does. Each test then drives the editor's private mouse and
 * key handlers through reflection. It checks tile numbers, pixels or the ROM bytes. Edits are
 * written with Assemble and read back through a tilemap built only from the ROM. Draw, Fill and
 * Select are flags on the shared State singleton, so each test sets them before clicking.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using MAPJESTER;
using Xunit;

namespace MapJester.Tests
{
	public class TilemapEditorTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so these are rebuilt by the constructor every
		/// time.
		/// </summary>
		private Location location;
		private Tileset tileset;
		private LocationTilemap tilemap;
		private TilesetEditor tilesetEditor;
		private TilemapEditor editor;

		// The objects as the Locations form builds them for location 0.
		public TilemapEditorTests()
		{
			TestRom.Open();
			location = Model.Locations[0];
			PaletteSet paletteSet = Model.PaletteSets[location.PaletteSetIndex];
			tileset = new Tileset(location, paletteSet);
			tilemap = new LocationTilemap(location, tileset, null);
			SoliditySet soliditySet = new SoliditySet(location.TilesetPackIndex);
			Overlay overlay = new Overlay();
			tilesetEditor = new TilesetEditor(tileset, soliditySet, (Action)(() => { }), paletteSet, overlay);
			editor = new TilemapEditor(null, location, tilemap, soliditySet, tileset, overlay, null, tilesetEditor);
		}

		public void Dispose()
		{
			// Draw and Fill live on the shared State singleton; clearing them keeps a test that
			// turned them on from changing what clicks do in the next test.
			State.Instance.Draw = State.Instance.Fill = false;
			editor.Dispose();
			tilesetEditor.Dispose();
		}

		private LocationTilemap Reread()
		{
			// A new Tileset is built too, so the result rests only on what Assemble wrote into the
			// ROM and not on objects already in memory.
			return new LocationTilemap(location, new Tileset(location, Model.PaletteSets[location.PaletteSetIndex]), null);
		}

		private void Click(int x, int y)
		{
			// The point is in map pixels and a tile is 16 pixels wide, so (5*16+5, 2*16+3) lands
			// in tile (5,2).
			Private.Invoke(editor, "picture_MouseDown", editor.Picture, Private.Mouse(x, y));
		}

		[Fact]
		public void SetTileNumThenAssembleIsSeenByANewTilemap()
		{
			int before = tilemap.GetTileNum(0, 3 * 16, 2 * 16);
			// Picking a number other than the current one means the check fails unless the new
			// value really reached the ROM.
			int tile = before == 5 ? 6 : 5;
			tilemap.SetTileNum(tile, 0, 3 * 16, 2 * 16);
			tilemap.Assemble();

			LocationTilemap reread = Reread();
			Assert.Equal(tile, reread.GetTileNum(0, 3 * 16, 2 * 16));
			// The other tiles keep their words: (3,0) is 0x4002, tile 2 mirrored.
			Assert.Equal(2, reread.GetTileNum(0, 3 * 16, 0));
			Assert.True(reread.Tilemaps_Tiles[0][3].Mirror);
		}

		[Fact]
		public void ADrawClickPutsTheTilesetEditorsSelectedTileDrawnAsTheFullDrawDoes()
		{
			State.Instance.Draw = true;
			tilesetEditor.SelectedTile = 2;
			Click(5 * 16 + 5, 2 * 16 + 3);

			Assert.Equal(2, tilemap.GetTileNum(0, 5 * 16, 2 * 16));
			Assert.True(editor.Modified);
			// Location 0 has colour math on L1: the edited tile is blended once, as in a new map.
			tilemap.Assemble();
			// Only the 16x16 block of the edited tile is compared; rows of the pixel buffer are
			// 1024 wide, so pixel (x,y) is at y*1024+x.
			int[] full = Reread().Pixels;
			for (int y = 2 * 16; y < 3 * 16; y++)
				for (int x = 5 * 16; x < 6 * 16; x++)
					Assert.Equal(full[y * 1024 + x], tilemap.Pixels[y * 1024 + x]);
		}

		[Fact]
		public void AMapDrawnAgainOrATileDrawnShowsWhatANewMapShows()
		{
			// Tile 1's subtile 0 becomes a blank graphic of priority 1: no old pixels stay under it.
			Bits.SetShort(tileset.Tilesets_bytes[0], 8, 0x2000);
			tileset.RedrawTilesets();
			// The tiles are redrawn first so the map redraw uses the changed tile 1.
			tilemap.RedrawTilemap();
			Assert.Equal(new LocationTilemap(location, tileset, null).Pixels, tilemap.Pixels);

			// With L1 disabled, an L1 tile drawn on the map is not shown.
			location.DisableL1 = true;
			tilemap.RedrawTilemap();
			// A copy is kept so the check after SetTileNum compares against the earlier pixels
			// even if the buffer is changed in place.
			int[] shown = (int[])tilemap.Pixels.Clone();
			tilemap.SetTileNum(2, 0, 5 * 16, 2 * 16);
			Assert.Equal(shown, tilemap.Pixels);
		}

		[Fact]
		public void AClickOnTheMapTakesTheKeysSoCtrlCAndCtrlVCopyAndPaste()
		{
			using (Form other = new Form())
			{
				editor.Show();
				other.Show();
				// Another form holds focus before the click, so Focused afterwards shows that the
				// click moved focus to the editor.
				other.Focus();
				State.Instance.Select = true;
				// With Select on, the press in tile (0,0) and the move into tile (1,1) mark a 2x2
				// block.
				Click(3, 3);
				Private.Invoke(editor, "picture_MouseMove", editor.Picture, Private.Mouse(16 + 3, 16 + 3));
				State.Instance.Select = false;
				Assert.True(editor.Focused);
				Private.Invoke(editor, "TilemapEditor_KeyDown", editor, new KeyEventArgs(Keys.Control | Keys.C));
				// A move with no button held sets where the paste goes: tile (4,4).
				Private.Invoke(editor, "picture_MouseMove", editor.Picture, new MouseEventArgs(MouseButtons.None, 0, 4 * 16 + 3, 4 * 16 + 3, 0));
				Private.Invoke(editor, "TilemapEditor_KeyDown", editor, new KeyEventArgs(Keys.Control | Keys.V));
				for (int y = 0; y < 2; y++)
					for (int x = 0; x < 2; x++)
						Assert.Equal(tilemap.GetTileNum(0, x * 16, y * 16), tilemap.GetTileNum(0, (4 + x) * 16, (4 + y) * 16));
			}
		}

		[Fact]
		public void FillReplacesOnlyTheConnectedRun()
		{
			// Tile 1 everywhere, split by a column of tile 2 at x = 4.
			int width = location.TilemapPack.MapWidth, height = location.TilemapPack.MapHeight;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					tilemap.SetTileNum(x == 4 ? 2 : 1, 0, x * 16, y * 16);

			State.Instance.Fill = true;
			tilesetEditor.SelectedTile = 7;
			// The fill starts at tile (1,1), left of the column of tile 2, and must stop there
			// without reaching x > 4.
			Click(16 + 8, 16 + 8);

			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					Assert.Equal(x < 4 ? 7 : x == 4 ? 2 : 1, tilemap.GetTileNum(0, x * 16, y * 16));
		}

		[Fact]
		public void AnEditThatDoesNotFitShowsTheMessageAndLeavesTheRom()
		{
			// The L2 block is stored tight, so tiles with no pattern do not fit in it.
			int width = location.TilemapPack.MapWidth, height = location.TilemapPack.MapHeight;
			// A fixed seed gives the same tiles on every run.
			Random random = new Random(1);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					tilemap.SetTileNum(random.Next(256), 1, x * 16, y * 16);
			byte[] before = (byte[])Model.ROM.Clone();

			// The text of each message shown while Assemble runs is collected, and each message is
			// answered with OK.
			List<string> shown = Dialogs.Answer(() => tilemap.Assemble(), DialogResult.OK);

			Assert.Single(shown);
			Assert.Contains("L2 tilemap", shown[0]);
			// A failed Assemble must leave every ROM byte as it was.
			Assert.Equal(before, Model.ROM);
		}
	}
}
