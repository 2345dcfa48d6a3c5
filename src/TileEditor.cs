using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Edits one tileset tile: a click on the zoomed tile picks one of its four subtiles, whose
	/// graphic number, palette, priority, mirror and invert the controls below change.
	/// </summary>
	public class TileEditor : Form
	{
		#region Variables

		private TilesetEditor tilesetEditor;
		private Tileset tileset;
		private PaletteSet paletteSet;
		private Delegate update;
		private int layer;
		private int index;
		private Tile tile;
		private int subtile;
		private bool updating;

		private PictureBox picture = new PictureBox();
		private NumericUpDown graphic = new NumericUpDown();
		private NumericUpDown palette = new NumericUpDown();
		private CheckBox priority = new CheckBox();
		private CheckBox mirror = new CheckBox();
		private CheckBox invert = new CheckBox();

		#endregion

		public TileEditor(TilesetEditor tilesetEditor, Tileset tileset, PaletteSet paletteSet, Delegate update, int layer, int index)
		{
			this.tilesetEditor = tilesetEditor;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			ClientSize = new Size(136, 280);

			picture.Size = new Size(128, 128);
			picture.Location = new Point(4, 4);
			picture.Paint += new PaintEventHandler(picture_Paint);
			picture.MouseClick += new MouseEventHandler(picture_MouseClick);
			Controls.Add(picture);

			graphic.Maximum = 1023;
			palette.Maximum = 7;
			priority.Text = "Priority 1";
			mirror.Text = "Mirror";
			invert.Text = "Invert";
			Control[] controls = { new Label { Text = "Graphic" }, graphic, new Label { Text = "Palette" }, palette, priority, mirror, invert };
			for (int i = 0; i < controls.Length; i++)
			{
				controls[i].SetBounds(4, 138 + i * 20, 128, 20);
				Controls.Add(controls[i]);
			}
			graphic.ValueChanged += new EventHandler(subtile_Changed);
			palette.ValueChanged += new EventHandler(subtile_Changed);
			priority.CheckedChanged += new EventHandler(subtile_Changed);
			mirror.CheckedChanged += new EventHandler(subtile_Changed);
			invert.CheckedChanged += new EventHandler(subtile_Changed);

			Reload(tileset, paletteSet, update, layer, index);
		}

		/// <summary>
		/// Shows tile index of the layer; the subtile chosen stays chosen.
		/// </summary>
		public void Reload(Tileset tileset, PaletteSet paletteSet, Delegate update, int layer, int index)
		{
			this.tileset = tileset;
			this.paletteSet = paletteSet;
			this.update = update;
			this.layer = layer;
			this.index = index;
			tile = tileset.Tilesets_tiles[layer][index];
			Text = "TILE L" + (layer + 1) + " #" + index;
			RefreshSubtile();
		}

		/// <summary>
		/// Puts the chosen subtile's values in the controls without taking them as edits.
		/// </summary>
		private void RefreshSubtile()
		{
			Subtile s = tile.Subtiles[subtile];
			updating = true;
			graphic.Value = s.Index;
			palette.Value = s.Palette;
			priority.Checked = s.Priority1;
			mirror.Checked = s.Mirror;
			invert.Checked = s.Invert;
			updating = false;
			picture.Invalidate();
		}

		#region Event Handlers

		private void picture_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
			e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
			e.Graphics.DrawImage(Icons.Emptyblock, new Rectangle(0, 0, 128, 128), new Rectangle(0, 0, 16, 16), GraphicsUnit.Pixel);
			using (Bitmap image = Do.PixelsToImage(tile.Pixels, 16, 16))
				e.Graphics.DrawImage(image, 0, 0, 128, 128);
			e.Graphics.PixelOffsetMode = PixelOffsetMode.Default;
			e.Graphics.DrawRectangle(Pens.Black, subtile % 2 * 64, subtile / 2 * 64, 63, 63);
			e.Graphics.DrawRectangle(Pens.White, subtile % 2 * 64 + 1, subtile / 2 * 64 + 1, 61, 61);
		}

		private void picture_MouseClick(object sender, MouseEventArgs e)
		{
			subtile = e.Y / 64 * 2 + e.X / 64;
			RefreshSubtile();
		}

		/// <summary>
		/// Puts the controls' word (graphic number in bits 0-9, then vhopppcc) in the tileset's
		/// words, so a redraw of the tileset keeps it, and redraws the chosen subtile from it, then
		/// the tileset view, and has the owner rebuild the map.
		/// </summary>
		private void subtile_Changed(object sender, EventArgs e)
		{
			if (updating)
				return;
			int word = (int)graphic.Value | (int)palette.Value << 10 |
				(priority.Checked ? 0x2000 : 0) | (mirror.Checked ? 0x4000 : 0) | (invert.Checked ? 0x8000 : 0);
			Bits.SetShort(tileset.Tilesets_bytes[layer], (index * 4 + subtile) * 2, word);
			tile.Subtiles[subtile] = Do.DrawSubtile((ushort)(word & 0x3FF), (byte)(word >> 8), tileset.Graphics, paletteSet.Palettes, 0x20);
			picture.Invalidate();
			tilesetEditor.Modified = true;
			tilesetEditor.Invalidate(true);
			update.DynamicInvoke();
		}

		#endregion
	}
}
