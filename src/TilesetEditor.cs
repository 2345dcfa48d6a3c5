using System;
using System.Drawing;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Shows a layer's 256 tiles, 16 to a row. A click picks the tile the tilemap editor draws
	/// with; a double-click opens the tile editor on it.
	/// </summary>
	public class TilesetEditor : Form
	{
		#region Variables

		private Tileset tileset;
		private Delegate update;
		private PaletteSet paletteSet;
		private Overlay overlay;
		private State state = State.Instance;
		private int tileLayer; // the layer and tile the tile editor shows
		private int tileIndex;

		private ToolStrip toolStrip = new ToolStrip();
		private ToolStripButton[] layerButtons = new ToolStripButton[3];
		private PictureBox picture = new PictureBox();

		public bool Modified { get; set; }
		/// <summary>The layer shown: 0 for L1, 1 for L2, 2 for L3.</summary>
		public int Layer { get; set; }
		/// <summary>The tile the tilemap editor draws with.</summary>
		public int SelectedTile { get; set; }
		public TileEditor TileEditor { get; set; }

		#endregion

		public TilesetEditor(Tileset tileset, SoliditySet soliditySet, Delegate update, PaletteSet paletteSet, Overlay overlay)
		{
			Text = "TILESET";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;

			for (int i = 0; i < 3; i++)
			{
				layerButtons[i] = new ToolStripButton("L" + (i + 1));
				layerButtons[i].Tag = i;
				layerButtons[i].Click += new EventHandler(layerButton_Click);
				toolStrip.Items.Add(layerButtons[i]);
			}
			layerButtons[0].Checked = true;

			picture.Size = new Size(256, 256);
			picture.Paint += new PaintEventHandler(picture_Paint);
			picture.MouseClick += new MouseEventHandler(picture_MouseClick);
			picture.MouseDoubleClick += new MouseEventHandler(picture_MouseDoubleClick);

			Controls.Add(picture);
			Controls.Add(toolStrip);
			picture.Location = new Point(0, toolStrip.Height);
			ClientSize = new Size(256, toolStrip.Height + 256);

			Reload(tileset, soliditySet, update, paletteSet, overlay);
		}

		public void Reload(Tileset tileset, SoliditySet soliditySet, Delegate update, PaletteSet paletteSet, Overlay overlay)
		{
			this.tileset = tileset;
			this.update = update;
			this.paletteSet = paletteSet;
			this.overlay = overlay;

			if (TileEditor != null && !TileEditor.IsDisposed)
				TileEditor.Reload(tileset, paletteSet, update, tileLayer, tileIndex);
			picture.Invalidate();
		}

		/// <summary>
		/// Sets which layer buttons can be chosen.
		/// </summary>
		public void EnableLayers(bool l1, bool l2, bool l3)
		{
			layerButtons[0].Enabled = l1;
			layerButtons[1].Enabled = l2;
			layerButtons[2].Enabled = l3;
		}

		#region Event Handlers

		private void layerButton_Click(object sender, EventArgs e)
		{
			Layer = (int)((ToolStripButton)sender).Tag;
			for (int i = 0; i < 3; i++)
				layerButtons[i].Checked = i == Layer;
			picture.Invalidate();
		}

		/// <summary>
		/// Draws the layer's tiles over the transparent backdrop, then the grid and the selected
		/// tile's frame. The tileset holds no tiles for L3, so L3 shows the backdrop alone.
		/// </summary>
		private void picture_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawImage(Icons.Emptyblock, 0, 0);
			if (Layer < tileset.Tilesets_tiles.Length)
			{
				int[] pixels = new int[256 * 256];
				Tile[] tiles = tileset.Tilesets_tiles[Layer];
				for (int i = 0; i < tiles.Length; i++)
					Do.PixelsToPixels(tiles[i].Pixels, pixels, 256, new Rectangle(i % 16 * 16, i / 16 * 16, 16, 16));
				using (Bitmap image = Do.PixelsToImage(pixels, 256, 256))
					e.Graphics.DrawImage(image, 0, 0);
			}
			if (state.TileGrid)
				overlay.DrawTileGrid(e.Graphics, Color.Gray, picture.Size, new Size(16, 16), 1);
			e.Graphics.DrawRectangle(Pens.Black, SelectedTile % 16 * 16, SelectedTile / 16 * 16, 15, 15);
			e.Graphics.DrawRectangle(Pens.White, SelectedTile % 16 * 16 + 1, SelectedTile / 16 * 16 + 1, 13, 13);
		}

		private void picture_MouseClick(object sender, MouseEventArgs e)
		{
			SelectedTile = e.Y / 16 * 16 + e.X / 16;
			picture.Invalidate();
		}

		/// <summary>
		/// Opens the tile editor on the double-clicked tile, making a new one if the last was
		/// closed.
		/// </summary>
		private void picture_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (Layer >= tileset.Tilesets_tiles.Length)
				return;
			SelectedTile = e.Y / 16 * 16 + e.X / 16;
			tileLayer = Layer;
			tileIndex = SelectedTile;
			if (TileEditor == null || TileEditor.IsDisposed)
				TileEditor = new TileEditor(this, tileset, paletteSet, update, tileLayer, tileIndex);
			else
				TileEditor.Reload(tileset, paletteSet, update, tileLayer, tileIndex);
			TileEditor.Show();
			TileEditor.BringToFront();
		}

		#endregion
	}
}
