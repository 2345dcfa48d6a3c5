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
		private int updates;
		private TilesetEditor editor;

		/// <summary>Opens the test ROM and builds the tileset as the Locations form does.</summary>
		private TilesetEditor Open()
		{
			TestRom.Open();
			location = Model.Locations[0];
			ps = Model.PaletteSets[location.PaletteSetIndex];
			tileset = new Tileset(location, ps);
			SoliditySet ss = new SoliditySet(location.TilesetPackIndex);
			// Like the Locations form's update: redraw the tileset from its words, reload the editor.
			Action update = null;
			update = () => { updates++; tileset.RedrawTilesets(); editor.Reload(tileset, ss, update, ps, new Overlay()); };
			return editor = new TilesetEditor(tileset, ss, update, ps, new Overlay());
		}

		private static object Field(object obj, string name)
		{
			return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		private static void Invoke(object obj, string name, params object[] args)
		{
			obj.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
		}

		private static MouseEventArgs Mouse(int x, int y)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
		}

		[Fact]
		public void DrawTilesetTurnsTilesBackIntoTheirWords()
		{
			using (Open())
			{
				for (int layer = 0; layer < 2; layer++)
				{
					byte[] words = new byte[tileset.Tilesets_bytes[layer].Length];
					tileset.DrawTileset(tileset.Tilesets_tiles[layer], words);
					Assert.Equal(tileset.Tilesets_bytes[layer], words);
				}
			}
		}

		[Fact]
		public void AClickSelectsTheTileAndALayerButtonSwitchesTheLayer()
		{
			using (Open())
			{
				Invoke(editor, "picture_MouseClick", null, Mouse(3 * 16 + 5, 2 * 16 + 9));
				Assert.Equal(35, editor.SelectedTile);

				((ToolStripButton[])Field(editor, "layerButtons"))[1].PerformClick();
				Assert.Equal(1, editor.Layer);
			}
		}

		[Fact]
		public void ASubtileChangedInTheTileEditorIsInTheRomAfterAssemble()
		{
			using (Open())
			{
				// Double-click tile 17 of L1, then pick its subtile 3 (bottom right).
				Invoke(editor, "picture_MouseDoubleClick", null, Mouse(16 + 2, 16 + 2));
				TileEditor tileEditor = editor.TileEditor;
				Invoke(tileEditor, "picture_MouseClick", null, Mouse(100, 100));
				((NumericUpDown)Field(tileEditor, "graphic")).Value = 0x82;
				((NumericUpDown)Field(tileEditor, "palette")).Value = 5;
				((CheckBox)Field(tileEditor, "mirror")).Checked = true;
				((CheckBox)Field(tileEditor, "invert")).Checked = true;
				tileEditor.Close();

				Subtile shown = tileset.Tilesets_tiles[0][17].Subtiles[3];
				Assert.Equal(0x82, shown.Index);
				Assert.True(editor.Modified);
				Assert.NotEqual(0, updates);

				tileset.Assemble(256);
				Subtile saved = new Tileset(location, ps).Tilesets_tiles[0][17].Subtiles[3];
				Assert.Equal(0x82, saved.Index);
				Assert.Equal(5, saved.Palette);
				Assert.True(saved.Mirror && saved.Invert);
				Assert.Equal(shown.Pixels, saved.Pixels);
			}
		}

		[Fact]
		public void AssembleWritesTheGraphicsEditedInPlaceBack()
		{
			using (Open())
			{
				tileset.Graphics[0x1000 + 0x25] ^= 0xFF;
				byte edited = tileset.Graphics[0x1000 + 0x25];
				tileset.Assemble(16, 0);
				Assert.Equal(edited, new Tileset(location, ps).Graphics[0x1000 + 0x25]);
			}
		}
	}
}
