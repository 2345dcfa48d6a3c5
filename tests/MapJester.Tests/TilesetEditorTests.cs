/*
 * Checks the tileset editor and its link to the map. Some tests build location 0's tileset
 * directly through Open. Others open the whole Locations form and reach its private tileset,
 * tilemap and editors by reflection. Edits are made through private click handlers and the tile
 * editor's controls, and answering Yes when the form closes saves them. Model.WriteRom then writes
 * them out, and the tests read them back by reopening the file through MainWindow and rebuilding a
 * Tileset from the ROM.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using MAPJESTER;
using Xunit;

namespace MapJester.Tests
{
	public class TilesetEditorTests
	{
		private Location location;
		private PaletteSet ps;
		private Tileset tileset;

		/// <summary>Opens the test ROM and builds the tileset as the Locations form does.</summary>
		private TilesetEditor Open()
		{
			TestRom.Open();
			location = Model.Locations[0];
			ps = Model.PaletteSets[location.PaletteSetIndex];
			tileset = new Tileset(location, ps);
			SoliditySet ss = new SoliditySet(location.TilesetPackIndex);
			// The tileset editor gets an empty callback, as nothing here reacts to it.
			return new TilesetEditor(tileset, ss, new Action(() => { }), ps, new Overlay());
		}

		[Fact]
		public void DrawTilesetTurnsTilesBackIntoTheirWords()
		{
			using (Open())
			{
				for (int layer = 0; layer < 2; layer++)
				{
					byte[] words = new byte[tileset.Tilesets_bytes[layer].Length];
					// Encoding each layer's decoded tiles must give back exactly the stored bytes,
					// so the round trip loses nothing.
					tileset.DrawTileset(tileset.Tilesets_tiles[layer], words);
					Assert.Equal(tileset.Tilesets_bytes[layer], words);
				}
			}
		}

		[Fact]
		public void AClickSelectsTheTileAndALayerButtonSwitchesTheLayer()
		{
			using (TilesetEditor editor = Open())
			{
				// Pixel (53,41) is tile (3,2); with 16 tiles to a row that is 2*16+3 = 35.
				Private.Invoke(editor, "picture_MouseClick", null, Private.Mouse(3 * 16 + 5, 2 * 16 + 9));
				Assert.Equal(35, editor.SelectedTile);

				((ToolStripButton[])Private.Field(editor, "layerButtons"))[1].PerformClick();
				Assert.Equal(1, editor.Layer);
				// The tileset has no L3 tiles: L3 is redrawn as nothing and reads as tile 0.
				tileset.RedrawTilesets(2);
				Assert.Equal(0, tileset.GetTileNum(2, 3, 2));
			}
		}

		[Fact]
		public void OnTheLocationsFormAPickedTileIsDrawnAndASubtileEditShowsAndIsSavedOnYes()
		{
			string path = TestRom.Open();
			Locations form = new Locations();
			form.Show();
			TilesetEditor tilesetEditor = (TilesetEditor)Private.Field(form, "tilesetEditor");
			TilemapEditor tilemapEditor = (TilemapEditor)Private.Field(form, "tilemapEditor");

			// Pick tile 5 in the tileset and draw it at (6,0) of the L1 map.
			Private.Invoke(tilesetEditor, "picture_MouseClick", null, Private.Mouse(5 * 16 + 3, 3));
			State.Instance.Draw = true;
			Private.Invoke(tilemapEditor, "picture_MouseDown", tilemapEditor.Picture, Private.Mouse(6 * 16 + 3, 3));
			State.Instance.Draw = false;
			// Moving away and back rebuilds the map from the ROM, the drawn tile assembled first.
			Private.Field<NumericUpDown>(form, "locationNum").Value = 1;
			Private.Field<NumericUpDown>(form, "locationNum").Value = 0;
			Assert.Equal(5, ((LocationTilemap)Private.Field(form, "tilemap")).GetTileNum(0, 6 * 16, 0));

			// Tile 2 is at (2,0) of the map; its subtile 3 becomes graphic 0 (0x80), palette 5, inverted.
			int before = ((LocationTilemap)Private.Field(form, "tilemap")).Pixels[12 * 1024 + 2 * 16 + 12];
			Private.Invoke(tilesetEditor, "picture_MouseDoubleClick", null, Private.Mouse(2 * 16 + 3, 3));
			TileEditor tileEditor = tilesetEditor.TileEditor;
			// The click picks the subtile that the graphic, palette and invert controls then
			// change; the checks below show it is subtile 3.
			Private.Invoke(tileEditor, "picture_MouseClick", null, Private.Mouse(100, 100));
			((NumericUpDown)Private.Field(tileEditor, "graphic")).Value = 0x80;
			((NumericUpDown)Private.Field(tileEditor, "palette")).Value = 5;
			((CheckBox)Private.Field(tileEditor, "invert")).Checked = true;
			Assert.True(tilesetEditor.Modified);
			// The form's tileset and the map's tiles both show the new graphic at once, before
			// anything is saved.
			Assert.Equal(0x80, ((Tileset)Private.Field(form, "tileset")).Tilesets_tiles[0][2].Subtiles[3].Index);
			LocationTilemap map = (LocationTilemap)Private.Field(form, "tilemap");
			Assert.Equal(0x80, map.Tilemaps_Tiles[0][2].Subtiles[3].Index);
			Assert.NotEqual(before, map.Pixels[12 * 1024 + 2 * 16 + 12]);

			// Yes saves the form's edits into Model.ROM; WriteRom puts them on disk so the
			// reopened file holds them.
			Dialogs.Answer(form.Close, DialogResult.Yes);
			Model.WriteRom();
			using (MainWindow window = new MainWindow())
				window.OpenMRUFile(path);
			location = Model.Locations[0];
			tileset = new Tileset(location, Model.PaletteSets[location.PaletteSetIndex]);
			Subtile saved = tileset.Tilesets_tiles[0][2].Subtiles[3];
			Assert.Equal(0x80, saved.Index);
			Assert.Equal(5, saved.Palette);
			Assert.True(saved.Invert && !saved.Mirror);
			// The tile 5 drawn earlier must still be on the map after the tileset save.
			Assert.Equal(5, new LocationTilemap(location, tileset, null).GetTileNum(0, 6 * 16, 0));
		}

		[Fact]
		public void YesAfterAMapEditLeavesTheTilesetBlocksSoALaterTileEditStillFits()
		{
			string path = TestRom.Open();
			Locations form = new Locations();
			form.Show();
			TilemapEditor tilemapEditor = (TilemapEditor)Private.Field(form, "tilemapEditor");
			State.Instance.Draw = true;
			Private.Invoke(tilemapEditor, "picture_MouseDown", tilemapEditor.Picture, Private.Mouse(3 * 16 + 3, 4 * 16 + 3));
			State.Instance.Draw = false;
			Dialogs.Answer(form.Close, DialogResult.Yes);
			// The map save must leave the first 0x900 bytes of both tileset blocks and both
			// graphics blocks exactly as the test ROM builds them.
			byte[] rom = TestRom.Build();
			foreach (int block in new[] { TestRom.L1Tileset, TestRom.L2Tileset, TestRom.Graphics0, TestRom.Graphics1 })
				Assert.Equal(Bits.GetBytes(rom, block, 0x900), Bits.GetBytes(Model.ROM, block, 0x900));
			Model.WriteRom();

			// After reopening, L1 tile 1's subtile 3 takes graphic 130, palette 6, priority, mirror and invert.
			using (MainWindow window = new MainWindow())
				window.OpenMRUFile(path);
			form = new Locations();
			form.Show();
			TilesetEditor tilesetEditor = (TilesetEditor)Private.Field(form, "tilesetEditor");
			Private.Invoke(tilesetEditor, "picture_MouseDoubleClick", null, Private.Mouse(16 + 3, 3));
			TileEditor tileEditor = tilesetEditor.TileEditor;
			Private.Invoke(tileEditor, "picture_MouseClick", null, Private.Mouse(100, 100));
			((NumericUpDown)Private.Field(tileEditor, "graphic")).Value = 130;
			((NumericUpDown)Private.Field(tileEditor, "palette")).Value = 6;
			foreach (string box in new[] { "priority", "mirror", "invert" })
				((CheckBox)Private.Field(tileEditor, box)).Checked = true;
			// This save shows exactly one message, answered with OK, yet the edit must still be
			// stored, as checked below.
			Assert.Single(Dialogs.Answer(form.Close, DialogResult.Yes, DialogResult.OK));
			Model.WriteRom();
			using (MainWindow window = new MainWindow())
				window.OpenMRUFile(path);
			// This tileset is read with palette set TestRom.PaletteSet0 and not the location's own
			// index.
			Subtile saved = new Tileset(Model.Locations[0], Model.PaletteSets[TestRom.PaletteSet0]).Tilesets_tiles[0][1].Subtiles[3];
			Assert.True(saved.Index == 130 && saved.Palette == 6 && saved.Priority1 && saved.Mirror && saved.Invert);
		}

		[Fact]
		public void AssembleWritesTheGraphicsEditedInPlaceBack()
		{
			using (Open())
			{
				// Inverting every bit makes the byte surely differ from its old value.
				tileset.Graphics[0x1000 + 0x25] ^= 0xFF;
				byte edited = tileset.Graphics[0x1000 + 0x25];
				tileset.Assemble(16, 0);
				// A new Tileset reads the byte back from the ROM, so a match shows Assemble wrote
				// the change made directly in Graphics.
				Assert.Equal(edited, new Tileset(location, ps).Graphics[0x1000 + 0x25]);
			}
		}
	}
}
