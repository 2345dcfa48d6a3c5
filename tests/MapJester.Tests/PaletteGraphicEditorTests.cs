using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MAPJESTER;
using Xunit;

namespace MapJester.Tests
{
	public class PaletteGraphicEditorTests
	{
		private int updates;

		/// <summary>
		/// The colour index of pixel (x, y) of 4bpp subtile n, read from its planes as the design gives them.
		/// </summary>
		private static int Pixel(byte[] graphics, int n, int x, int y)
		{
			int index = 0;
			for (int plane = 0; plane < 4; plane++)
				index |= ((graphics[n * 32 + y * 2 + (plane >> 1) * 16 + (plane & 1)] >> (7 - x)) & 1) << plane;
			return index;
		}

		private GraphicEditor OpenGraphicEditor(out byte[] graphics)
		{
			TestRom.Open();
			Location location = Model.Locations[0];
			PaletteSet ps = Model.PaletteSets[location.PaletteSetIndex];
			Tileset tileset = new Tileset(location, ps);
			byte[] g = graphics = tileset.Graphics;
			// As the Locations form's GraphicUpdate, which reloads the editor after each change.
			GraphicEditor editor = null;
			Action update = null;
			update = () => { updates++; editor.Reload(update, g, g.Length, 0, ps, 0, 0x20); };
			return editor = new GraphicEditor(update, g, g.Length, 0, ps, 0, 0x20);
		}

		/// <summary>
		/// Chooses the mode on the toolbar and the colour in the palette, then draws one stroke
		/// through the given pixels of the zoomed subtile (24 screen pixels a pixel). A colour
		/// below 0 keeps the chosen one.
		/// </summary>
		private static void Stroke(GraphicEditor editor, Drawing mode, int color, params int[] xy)
		{
			ToolStrip toolStrip = null;
			foreach (Control control in editor.Controls)
				if (control is ToolStrip)
					toolStrip = (ToolStrip)control;
			foreach (ToolStripItem item in toolStrip.Items)
				if ((Drawing)item.Tag == mode)
					item.PerformClick();
			if (color >= 0)
				Private.Invoke(editor, "palettePicture_MouseDown", null, Private.Mouse(color * 12 + 2, 2));
			Private.Invoke(editor, "subtilePicture_MouseDown", null, Private.Mouse(xy[0] * 24 + 5, xy[1] * 24 + 5));
			for (int i = 2; i < xy.Length; i += 2)
				Private.Invoke(editor, "subtilePicture_MouseMove", null, Private.Mouse(xy[i] * 24 + 5, xy[i + 1] * 24 + 5));
			Private.Invoke(editor, "subtilePicture_MouseUp", null, Private.Mouse(0, 0));
		}

		private static void Check(byte[] graphics, Func<int, int, int> expected)
		{
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
					Assert.Equal(expected(x, y), Pixel(graphics, 0, x, y));
		}

		[Fact]
		public void PaletteColourIsRoundedTo15BitsAndAssembledIntoTheSet()
		{
			TestRom.Open();
			int index = Model.Locations[0].PaletteSetIndex;
			PaletteSet ps = Model.PaletteSets[index];
			using (PaletteEditor editor = new PaletteEditor(new Action(() => updates++), ps, 0x8, 0, 8))
			{
				// A click on palette 2, colour 5 opens the colour dialog, preset to the swatch's
				// colour; OK puts it back and tells the owner.
				int old = ps.Palettes[2][5];
				List<string> shown = Dialogs.Answer(() => Private.Invoke(editor, "picture_MouseClick", null, Private.Mouse(5 * 20 + 3, 2 * 20 + 3)), DialogResult.OK);
				Assert.Single(shown);
				Assert.Equal(1, updates);
				Assert.Equal(old, ps.Palettes[2][5]);

				// The step the click takes with the dialog's colour: 5 bits a channel.
				Private.Invoke(editor, "SetColor", 2, 5, Color.FromArgb(0x17, 0x34, 0xFF));
				Assert.Equal(2, updates);
				ps.Assemble();
				Assert.Equal((31 << 10) | (6 << 5) | 2, Bits.GetShort(Model.ROM, 0xD0000 + index * 8 * 32 + 2 * 32 + 5 * 2));
				Assert.Equal(ps.Palettes[2][5], new PaletteSet(Model.ROM, index, 0xD0000, 8, 16, 32).Palettes[2][5]);
			}
		}

		[Fact]
		public void EachDrawingModeChangesOnlyTheChosenSubtile()
		{
			byte[] graphics;
			using (GraphicEditor editor = OpenGraphicEditor(out graphics))
			{
				byte[] rest = new byte[graphics.Length - 32];
				Array.Copy(graphics, 32, rest, 0, rest.Length);

				Stroke(editor, Drawing.FillAll, 4, 4, 4);
				Check(graphics, (x, y) => 4);
				// A diagonal of colour 3 splits the subtile into two 4-connected halves.
				Stroke(editor, Drawing.Draw, 3, 7, 0, 6, 1, 5, 2, 4, 3, 3, 4, 2, 5, 1, 6, 0, 7);
				Check(graphics, (x, y) => x + y == 7 ? 3 : 4);
				Stroke(editor, Drawing.Fill, 2, 0, 0);
				Check(graphics, (x, y) => x + y == 7 ? 3 : x + y < 7 ? 2 : 4);
				Stroke(editor, Drawing.ReplaceColor, 5, 7, 7);
				Check(graphics, (x, y) => x + y == 7 ? 3 : x + y < 7 ? 2 : 5);
				Stroke(editor, Drawing.Erase, -1, 0, 0);
				Check(graphics, (x, y) => x + y == 0 ? 0 : x + y == 7 ? 3 : x + y < 7 ? 2 : 5);
				Assert.Equal(5, updates);

				// The dropper picks up colour 3, which the next draw puts down.
				Stroke(editor, Drawing.Dropper, 9, 7, 0);
				Assert.Equal(5, updates);
				Stroke(editor, Drawing.Draw, -1, 1, 0);
				Assert.Equal(3, Pixel(graphics, 0, 1, 0));

				byte[] after = new byte[rest.Length];
				Array.Copy(graphics, 32, after, 0, after.Length);
				Assert.Equal(rest, after);
			}
		}

		[Fact]
		public void UndoAndRedoGiveBackTheBytesBeforeAndAfterAStroke()
		{
			byte[] graphics;
			using (GraphicEditor editor = OpenGraphicEditor(out graphics))
			{
				byte[] original = (byte[])graphics.Clone();
				Stroke(editor, Drawing.FillAll, 6, 0, 0);
				byte[] filled = (byte[])graphics.Clone();
				Stroke(editor, Drawing.Draw, 7, 2, 2);
				byte[] drawn = (byte[])graphics.Clone();
				Assert.NotEqual(filled, drawn);

				KeyEventArgs undo = new KeyEventArgs(Keys.Control | Keys.Z), redo = new KeyEventArgs(Keys.Control | Keys.Y);
				Private.Invoke(editor, "GraphicEditor_KeyDown", editor, undo);
				Assert.Equal(filled, graphics);
				Private.Invoke(editor, "GraphicEditor_KeyDown", editor, undo);
				Assert.Equal(original, graphics);
				Private.Invoke(editor, "GraphicEditor_KeyDown", editor, redo);
				Private.Invoke(editor, "GraphicEditor_KeyDown", editor, redo);
				Assert.Equal(drawn, graphics);
				Assert.Equal(6, updates);

				// A new stroke after an undo leaves nothing to redo.
				Private.Invoke(editor, "GraphicEditor_KeyDown", editor, undo);
				Stroke(editor, Drawing.Erase, -1, 0, 0);
				byte[] erased = (byte[])graphics.Clone();
				Private.Invoke(editor, "GraphicEditor_KeyDown", editor, redo);
				Assert.Equal(erased, graphics);
			}
		}
	}
}
