using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Shows a location's map with its markers and edits its tiles: Draw puts the tileset
	/// editor's selected tile on the tileset editor's layer, Erase puts tile 0, Fill replaces the
	/// connected run of one tile number, and Select marks a rectangle that Ctrl+C copies and
	/// Ctrl+V pastes at the mouse. The edits stay in the tilemap until it is assembled.
	/// </summary>
	public class TilemapEditor : Form
	{
		#region Fields
		private State state = State.Instance;
		private Locations owner;
		private Location location;
		private LocationTilemap tilemap;
		private Overlay overlay;
		private TilesetEditor tilesetEditor;

		private Bitmap image; // the map as drawn; null until the next paint rebuilds it
		private Point mouse; // the tile under the mouse
		private Point selectStart; // the tile where the selection drag began
		private Rectangle selection = Rectangle.Empty; // in tiles
		private int[,] copied; // tile numbers copied from the selection

		private ToolStrip toolStrip;
		private ToolStripButton layer1, layer2, layer3, bg, priority1, npcs, tileMods, tileGrid;
		private ToolStripButton draw, erase, fill, select;
		private Panel panel;
		#endregion

		#region Properties
		public bool Modified { get; set; }
		public PictureBox Picture { get; private set; }
		private int layer { get { return tilesetEditor.Layer; } }
		private int mapWidth { get { return location.TilemapPack.MapWidth; } }
		private int mapHeight { get { return location.TilemapPack.MapHeight; } }
		#endregion

		#region Constructor
		public TilemapEditor(Locations owner, Location location, LocationTilemap tilemap, SoliditySet soliditySet, Tileset tileset, Overlay overlay, PaletteEditor paletteEditor, TilesetEditor tilesetEditor)
		{
			Text = "TILEMAP EDITOR";
			KeyPreview = true;
			KeyDown += new KeyEventHandler(TilemapEditor_KeyDown);

			toolStrip = new ToolStrip();
			layer1 = Toggle("L1", layer_Click);
			layer2 = Toggle("L2", layer_Click);
			layer3 = Toggle("L3", layer_Click);
			bg = Toggle("BG", layer_Click);
			priority1 = Toggle("P1", layer_Click);
			npcs = Toggle("NPCs", layer_Click);
			tileMods = Toggle("Tilemods", layer_Click);
			toolStrip.Items.Add(new ToolStripSeparator());
			tileGrid = Toggle("Grid", tileGrid_Click);
			toolStrip.Items.Add(new ToolStripSeparator());
			draw = Toggle("Draw", tool_Click);
			erase = Toggle("Erase", tool_Click);
			fill = Toggle("Fill", tool_Click);
			select = Toggle("Select", tool_Click);

			Picture = new PictureBox();
			Picture.Paint += new PaintEventHandler(picture_Paint);
			Picture.MouseDown += new MouseEventHandler(picture_MouseDown);
			Picture.MouseMove += new MouseEventHandler(picture_MouseMove);

			panel = new Panel();
			panel.Dock = DockStyle.Fill;
			panel.AutoScroll = true;
			panel.BackColor = SystemColors.ControlDark;
			panel.Controls.Add(Picture);

			Controls.Add(panel);
			Controls.Add(toolStrip);
			Size = new Size(800, 600);

			Reload(owner, location, tilemap, soliditySet, tileset, overlay, paletteEditor, tilesetEditor);
		}

		public void Reload(Locations owner, Location location, LocationTilemap tilemap, SoliditySet soliditySet, Tileset tileset, Overlay overlay, PaletteEditor paletteEditor, TilesetEditor tilesetEditor)
		{
			this.owner = owner;
			this.location = location;
			this.tilemap = tilemap;
			this.overlay = overlay;
			this.tilesetEditor = tilesetEditor;

			// The buttons follow the State, which the Locations form changes when it closes.
			layer1.Checked = state.Layer1;
			layer2.Checked = state.Layer2;
			layer3.Checked = state.Layer3;
			bg.Checked = state.BG;
			priority1.Checked = state.Priority1;
			npcs.Checked = state.NPCs;
			tileMods.Checked = state.TileMods;
			tileGrid.Checked = state.TileGrid;
			draw.Checked = state.Draw;
			erase.Checked = state.Erase;
			fill.Checked = state.Fill;
			select.Checked = state.Select;

			selection = Rectangle.Empty;
			Picture.Size = new Size(mapWidth * 16, mapHeight * 16);
			Redraw();
		}

		private ToolStripButton Toggle(string text, EventHandler click)
		{
			ToolStripButton button = new ToolStripButton(text);
			button.CheckOnClick = true;
			button.Click += click;
			toolStrip.Items.Add(button);
			return button;
		}
		#endregion

		#region Methods
		private void Redraw()
		{
			if (image != null) { image.Dispose(); }
			image = null;
			Picture.Invalidate();
		}

		private void SetTile(int tile, int tx, int ty)
		{
			tilemap.SetTileNum(tile, layer, tx * 16, ty * 16);
			Modified = true;
		}

		/// <summary>
		/// Replaces the 4-connected run of tiles on the layer that have the number of the tile at
		/// (tx, ty) with tile.
		/// </summary>
		private void Fill(int layer, int tx, int ty, int tile)
		{
			int target = tilemap.GetTileNum(layer, tx * 16, ty * 16);
			if (target == tile) { return; }
			Stack<Point> stack = new Stack<Point>();
			stack.Push(new Point(tx, ty));
			while (stack.Count > 0)
			{
				Point p = stack.Pop();
				if (p.X < 0 || p.Y < 0 || p.X >= mapWidth || p.Y >= mapHeight) { continue; }
				if (tilemap.GetTileNum(layer, p.X * 16, p.Y * 16) != target) { continue; }
				tilemap.SetTileNum(tile, layer, p.X * 16, p.Y * 16);
				stack.Push(new Point(p.X + 1, p.Y));
				stack.Push(new Point(p.X - 1, p.Y));
				stack.Push(new Point(p.X, p.Y + 1));
				stack.Push(new Point(p.X, p.Y - 1));
			}
			Modified = true;
		}

		private void Copy()
		{
			if (selection.IsEmpty) { return; }
			copied = new int[selection.Width, selection.Height];
			for (int y = 0; y < selection.Height; y++)
				for (int x = 0; x < selection.Width; x++)
					copied[x, y] = tilemap.GetTileNum(layer, (selection.X + x) * 16, (selection.Y + y) * 16);
		}

		/// <summary>
		/// Puts the copied tiles with their top-left at (tx, ty); what falls off the map is dropped.
		/// </summary>
		private void Paste(int tx, int ty)
		{
			if (copied == null) { return; }
			for (int y = 0; y < copied.GetLength(1) && ty + y < mapHeight; y++)
				for (int x = 0; x < copied.GetLength(0) && tx + x < mapWidth; x++)
					tilemap.SetTileNum(copied[x, y], layer, (tx + x) * 16, (ty + y) * 16);
			Modified = true;
		}

		// The tool's action at a tile, on a click or while dragging.
		private void Edit(int tx, int ty, bool drag)
		{
			// The tileset editor may show L3, which the map has no tiles for.
			if (tilemap.Tilemaps_Tiles[layer] == null) { return; }
			if (state.Draw) { SetTile(tilesetEditor.SelectedTile, tx, ty); }
			else if (state.Erase) { SetTile(0, tx, ty); }
			else if (state.Fill && !drag) { Fill(layer, tx, ty, tilesetEditor.SelectedTile); }
			else if (state.Select)
			{
				if (!drag) { selectStart = new Point(tx, ty); }
				selection = Rectangle.FromLTRB(Math.Min(selectStart.X, tx), Math.Min(selectStart.Y, ty),
					Math.Max(selectStart.X, tx) + 1, Math.Max(selectStart.Y, ty) + 1);
				Picture.Invalidate();
				return;
			}
			else { return; }
			Redraw();
		}
		#endregion

		#region Event Handlers
		private void picture_Paint(object sender, PaintEventArgs e)
		{
			if (image == null)
			{
				Size size = Picture.Size;
				image = Do.PixelsToImage(tilemap.GetPixels(Point.Empty, size), size.Width, size.Height);
			}
			e.Graphics.DrawImage(image, 0, 0);
			if (state.TileGrid)
				overlay.DrawTileGrid(e.Graphics, Color.Gray, Picture.Size, new Size(16, 16), 1);
			if (state.NPCs)
				overlay.DrawNPCs(e.Graphics, location.NPCMap);
			if (owner != null && owner.ExitPack != null)
				overlay.DrawExits(e.Graphics, owner.ExitPack);
			if (location.TilemapPack?.CurrentTilemod != null)
				overlay.DrawTilemod(e.Graphics, location.TilemapPack.CurrentTilemod);
			if (state.Select && !selection.IsEmpty)
			{
				using (Pen pen = new Pen(Color.White))
				{
					pen.DashStyle = DashStyle.Dash;
					e.Graphics.DrawRectangle(pen, selection.X * 16, selection.Y * 16, selection.Width * 16 - 1, selection.Height * 16 - 1);
				}
			}
		}

		private void picture_MouseDown(object sender, MouseEventArgs e)
		{
			Focus(); // nothing on the map takes the focus, so Ctrl+C and Ctrl+V would go elsewhere
			if (e.Button != MouseButtons.Left) { return; }
			if (e.X < 0 || e.Y < 0 || e.X >= mapWidth * 16 || e.Y >= mapHeight * 16) { return; }
			mouse = new Point(e.X / 16, e.Y / 16);
			Edit(mouse.X, mouse.Y, false);
		}

		private void picture_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.X < 0 || e.Y < 0 || e.X >= mapWidth * 16 || e.Y >= mapHeight * 16) { return; }
			Point tile = new Point(e.X / 16, e.Y / 16);
			if (tile == mouse) { return; }
			mouse = tile;
			if (e.Button == MouseButtons.Left) { Edit(mouse.X, mouse.Y, true); }
		}

		private void TilemapEditor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyData == (Keys.Control | Keys.C)) { Copy(); }
			else if (e.KeyData == (Keys.Control | Keys.V) && copied != null)
			{
				Paste(mouse.X, mouse.Y);
				Redraw();
			}
		}

		// A view toggle sets its State flag and rebuilds the map. Edits not yet written are
		// assembled first, since the rebuild reads the tilemap from the ROM.
		private void layer_Click(object sender, EventArgs e)
		{
			state.Layer1 = layer1.Checked;
			state.Layer2 = layer2.Checked;
			state.Layer3 = layer3.Checked;
			state.BG = bg.Checked;
			state.Priority1 = priority1.Checked;
			state.NPCs = npcs.Checked;
			state.TileMods = tileMods.Checked;
			if (Modified) { tilemap.Assemble(); }
			tilemap.RedrawTilemap();
			Redraw();
		}

		private void tileGrid_Click(object sender, EventArgs e)
		{
			state.TileGrid = tileGrid.Checked;
			Picture.Invalidate();
			tilesetEditor.Invalidate(true);
		}

		// The tools act like radio buttons: checking one unchecks the others.
		private void tool_Click(object sender, EventArgs e)
		{
			foreach (ToolStripButton button in new ToolStripButton[] { draw, erase, fill, select })
				if (button != sender) { button.Checked = false; }
			state.Draw = draw.Checked;
			state.Erase = erase.Checked;
			state.Fill = fill.Checked;
			state.Select = select.Checked;
			if (!state.Select) { selection = Rectangle.Empty; }
			Picture.Invalidate();
		}
		#endregion
	}
}
