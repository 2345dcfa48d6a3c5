/*
 * Lets the user paint 8x8 subtiles straight into a shared graphics buffer. The owner passes the
 * buffer, the byte range to show, a palette set and an update delegate, and Reload can later swap
 * any of them. A left-button stroke on the zoomed subtile goes through Apply to GetPixel and
 * SetPixel, which read and write the bit planes in place and set changed. On mouse up, a changed
 * stroke is pushed as a GraphicEdit built from the copy taken at mouse down, the sheet is redrawn
 * and the update delegate is invoked. Ctrl+Z and Ctrl+Y move those edits between the two stacks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MAPJESTER.Undo;

namespace MAPJESTER
{
	/// <summary>
	/// Edits graphics as 8x8 subtiles in place: a sheet of all subtiles to pick from, the chosen
	/// subtile zoomed for drawing, and the chosen palette's 16 colours.
	/// </summary>
	public class GraphicEditor : Form
	{
		/// <summary>
		/// Scale of the subtile sheet; the drawing area uses zoom, and each palette swatch is
		/// swatch pixels wide.
		/// </summary>
		private const int sheetZoom = 2;
		private const int zoom = 24;
		private const int swatch = 12;

		private Delegate update;
		private byte[] graphics;
		private int length;
		private int offset;
		private PaletteSet paletteSet;
		private byte format;

		/// <summary>
		/// color starts at 1, not at colour 0, which Do.DrawSubtile leaves transparent.
		/// </summary>
		private int subtile = 0;
		private int color = 1;
		private Drawing drawing = Drawing.Draw;
		private bool drawingStroke = false;
		/// <summary>
		/// changed is set by SetPixel only when a pixel really changes. before holds a copy of the
		/// whole graphics array, not only the shown range, taken when a stroke starts.
		/// </summary>
		private bool changed = false;
		private byte[] before;
		private Stack<Command> undoStack = new Stack<Command>();
		private Stack<Command> redoStack = new Stack<Command>();

		private ToolStrip toolStrip;
		private Panel sheetPanel;
		private PictureBox sheetPicture, subtilePicture, palettePicture;
		private NumericUpDown paletteNum;
		private Bitmap sheetImage;

		/// <summary>
		/// Subtiles in the shown range: 0x2000 bytes give 256 at format 0x20 and 512 at format
		/// 0x10.
		/// </summary>
		private int count { get { return length / format; } }
		private int palette { get { return (int)paletteNum.Value; } }

		public GraphicEditor(Delegate update, byte[] graphics, int length, int offset, PaletteSet paletteSet, int palette, byte format)
		{
			Text = "Graphic Editor";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			// KeyPreview lets the form see Ctrl+Z and Ctrl+Y even when a child control has focus.
			KeyPreview = true;
			KeyDown += new KeyEventHandler(GraphicEditor_KeyDown);

			toolStrip = new ToolStrip();
			toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			AddMode("Draw", Drawing.Draw);
			AddMode("Erase", Drawing.Erase);
			AddMode("Dropper", Drawing.Dropper);
			AddMode("Fill", Drawing.Fill);
			AddMode("Fill All", Drawing.FillAll);
			AddMode("Replace Color", Drawing.ReplaceColor);
			((ToolStripButton)toolStrip.Items[0]).Checked = true;

			sheetPicture = new PictureBox();
			sheetPicture.Paint += new PaintEventHandler(sheetPicture_Paint);
			sheetPicture.MouseDown += new MouseEventHandler(sheetPicture_MouseDown);
			sheetPanel = new Panel();
			sheetPanel.AutoScroll = true;
			sheetPanel.BorderStyle = BorderStyle.Fixed3D;
			sheetPanel.Location = new Point(4, 30);
			// 16 subtiles a row at sheetZoom make a 256-pixel-wide sheet. The panel is 24 pixels
			// wider than that and scrolls when the sheet is taller than 400.
			sheetPanel.Size = new Size(16 * 8 * sheetZoom + 24, 400);
			sheetPanel.Controls.Add(sheetPicture);

			subtilePicture = new PictureBox();
			subtilePicture.Location = new Point(sheetPanel.Right + 8, 30);
			subtilePicture.Size = new Size(8 * zoom, 8 * zoom);
			subtilePicture.Paint += new PaintEventHandler(subtilePicture_Paint);
			subtilePicture.MouseDown += new MouseEventHandler(subtilePicture_MouseDown);
			subtilePicture.MouseMove += new MouseEventHandler(subtilePicture_MouseMove);
			subtilePicture.MouseUp += new MouseEventHandler(subtilePicture_MouseUp);

			palettePicture = new PictureBox();
			palettePicture.Location = new Point(subtilePicture.Left, subtilePicture.Bottom + 8);
			palettePicture.Size = new Size(16 * swatch, 2 * swatch);
			palettePicture.Paint += new PaintEventHandler(palettePicture_Paint);
			palettePicture.MouseDown += new MouseEventHandler(palettePicture_MouseDown);

			Label paletteLabel = new Label();
			paletteLabel.Text = "Palette";
			paletteLabel.AutoSize = true;
			paletteLabel.Location = new Point(subtilePicture.Left, palettePicture.Bottom + 12);
			paletteNum = new NumericUpDown();
			// Palettes 0 to 7 are the range of the three palette bits that Do.DrawSubtile reads.
			paletteNum.Maximum = 7;
			paletteNum.Width = 48;
			paletteNum.Location = new Point(subtilePicture.Left + 60, palettePicture.Bottom + 8);
			paletteNum.ValueChanged += new EventHandler(paletteNum_ValueChanged);

			Controls.Add(sheetPanel);
			Controls.Add(subtilePicture);
			Controls.Add(palettePicture);
			Controls.Add(paletteLabel);
			Controls.Add(paletteNum);
			Controls.Add(toolStrip);
			ClientSize = new Size(subtilePicture.Right + 8, sheetPanel.Bottom + 4);
			// Reload runs last, and this.graphics is still null here, so it clears the stacks,
			// sets paletteNum and draws the sheet. Setting paletteNum can raise ValueChanged,
			// which redraws using the fields Reload has already set.
			Reload(update, graphics, length, offset, paletteSet, palette, format);
		}

		/// <summary>
		/// Shows length bytes of graphics from offset on. The owner reloads after each change it
		/// redraws, so for the same graphics the undo history and the chosen palette are kept.
		/// </summary>
		public void Reload(Delegate update, byte[] graphics, int length, int offset, PaletteSet paletteSet, int palette, byte format)
		{
			// This is a reference comparison: the same array object keeps the undo history even if
			// its bytes have changed.
			bool same = graphics == this.graphics;
			this.update = update;
			this.graphics = graphics;
			this.length = length;
			this.offset = offset;
			this.paletteSet = paletteSet;
			this.format = format;
			// A new range may hold fewer subtiles, so a choice past its end goes back to subtile
			// 0.
			if (subtile >= count)
			{
				subtile = 0;
			}
			// Rows of 16 are rounded up: 100 subtiles need 7 rows, which is 7 * 8 * 2 = 112 pixels
			// high.
			sheetPicture.Size = new Size(16 * 8 * sheetZoom, (count + 15) / 16 * 8 * sheetZoom);
			if (!same)
			{
				undoStack.Clear();
				redoStack.Clear();
				paletteNum.Value = palette;
			}
			RedrawSheet();
		}

		#region Pixels
		/// <summary>
		/// The colour index of pixel (x, y) of subtile n, read from its bit planes: plane pairs are
		/// 16 bytes apart, each row takes 2 bytes of a pair, and bit 7 is the leftmost pixel.
		/// </summary>
		private int GetPixel(int n, int x, int y)
		{
			// Subtile n starts n * format bytes in, and row y takes bytes y * 2 and y * 2 + 1 of
			// each plane pair.
			int row = offset + n * format + y * 2;
			int index = 0;
			for (int plane = 0; plane < format / 8; plane++)
			{
				// Plane p is read at offset +0, +1, +16 or +17 for p = 0 to 3, so format 0x10
				// reads only the first pair. For pixel x = 2, bit 5 of each byte is tested.
				index |= ((graphics[row + (plane >> 1) * 16 + (plane & 1)] >> (7 - x)) & 1) << plane;
			}
			return index;
		}

		private void SetPixel(int n, int x, int y, int index)
		{
			// Returning early leaves changed unset, so a stroke that repaints pixels in their own
			// colour adds no undo step.
			if (GetPixel(n, x, y) == index)
			{
				return;
			}
			int row = offset + n * format + y * 2;
			for (int plane = 0; plane < format / 8; plane++)
			{
				int i = row + (plane >> 1) * 16 + (plane & 1);
				if (((index >> plane) & 1) != 0)
				{
					// 0x80 >> x is the same bit GetPixel reads with >> (7 - x); x = 0 is bit 7.
					graphics[i] |= (byte)(0x80 >> x);
				}
				else
				{
					graphics[i] &= (byte)~(0x80 >> x);
				}
			}
			changed = true;
		}

		/// <summary>
		/// Turns the 4-connected pixels of the subtile that have the colour of (x, y) into index.
		/// </summary>
		private void Fill(int x, int y, int index)
		{
			int old = GetPixel(subtile, x, y);
			// Without this check the loop would never end, because filled pixels would still match
			// old and be pushed again.
			if (old == index)
			{
				return;
			}
			Stack<Point> points = new Stack<Point>();
			points.Push(new Point(x, y));
			while (points.Count > 0)
			{
				Point p = points.Pop();
				// Points are checked when they are popped, not when pushed, so neighbours outside
				// 0-7 or of another colour are dropped here. Each pixel changes to index only
				// once, which ends the loop.
				if (p.X < 0 || p.X > 7 || p.Y < 0 || p.Y > 7 || GetPixel(subtile, p.X, p.Y) != old)
				{
					continue;
				}
				SetPixel(subtile, p.X, p.Y, index);
				points.Push(new Point(p.X - 1, p.Y));
				points.Push(new Point(p.X + 1, p.Y));
				points.Push(new Point(p.X, p.Y - 1));
				points.Push(new Point(p.X, p.Y + 1));
			}
		}

		/// <summary>
		/// Applies the drawing mode at pixel (x, y) of the chosen subtile.
		/// </summary>
		private void Apply(int x, int y)
		{
			// A drag past the picture can arrive here; for example, e.X of 200 gives 200 / 24 = 8,
			// which is past the last column.
			if (x < 0 || x > 7 || y < 0 || y > 7)
			{
				return;
			}
			switch (drawing)
			{
				case Drawing.Draw: SetPixel(subtile, x, y, color); break;
				case Drawing.Erase: SetPixel(subtile, x, y, 0); break;
				case Drawing.Dropper:
					// Dropper only reads, so changed stays false and the click leaves no undo
					// step.
					color = GetPixel(subtile, x, y);
					palettePicture.Invalidate();
					break;
				case Drawing.Fill: Fill(x, y, color); break;
				case Drawing.FillAll:
				case Drawing.ReplaceColor:
					// old is read once, before the loop, so pixels already recoloured don't change
					// which ones match. If color equals old, SetPixel changes nothing.
					int old = GetPixel(subtile, x, y);
					for (int py = 0; py < 8; py++)
					{
						for (int px = 0; px < 8; px++)
						{
							// FillAll paints all 64 pixels. ReplaceColor paints only the pixels
							// with old's colour anywhere in the subtile, whether connected or not.
							if (drawing == Drawing.FillAll || GetPixel(subtile, px, py) == old)
							{
								SetPixel(subtile, px, py, color);
							}
						}
					}
					break;
			}
		}
		#endregion Pixels

		#region Drawing
		/// <summary>
		/// The ARGB pixels of subtile n in the chosen palette, colour 0 included, each pixel
		/// scale by scale.
		/// </summary>
		private int[] SubtilePixels(int n, int scale)
		{
			int size = 8 * scale;
			int[] pixels = new int[size * size];
			for (int i = 0; i < pixels.Length; i++)
			{
				// Each output pixel maps back to a source pixel by dividing by scale. With scale
				// 24, i = 192 * 50 + 100 gives x = 100 / 24 = 4 and y = 50 / 24 = 2. Colour 0
				// shows palette entry 0 here rather than transparency.
				pixels[i] = paletteSet.Palettes[palette][GetPixel(n, i % size / scale, i / size / scale)];
			}
			return pixels;
		}

		private void RedrawSheet()
		{
			int size = 8 * sheetZoom;
			int[] pixels = new int[sheetPicture.Width * sheetPicture.Height];
			for (int n = 0; n < count; n++)
			{
				// Subtile n goes to column n % 16 and row n / 16, so n = 35 lands at pixel (48,
				// 32).
				Do.PixelsToPixels(SubtilePixels(n, sheetZoom), pixels, sheetPicture.Width, new Rectangle(n % 16 * size, n / 16 * size, size, size));
			}
			if (sheetImage != null)
			{
				// Each redraw makes a new bitmap, so the old one is disposed before it is
				// replaced.
				sheetImage.Dispose();
			}
			sheetImage = Do.PixelsToImage(pixels, sheetPicture.Width, sheetPicture.Height);
			sheetPicture.Invalidate();
			subtilePicture.Invalidate();
			palettePicture.Invalidate();
		}
		#endregion Drawing

		#region Undo
		private void Undo()
		{
			Swap(undoStack, redoStack);
		}

		private void Redo()
		{
			Swap(redoStack, undoStack);
		}

		/// <summary>
		/// A GraphicEdit swaps the graphics with the bytes it holds, so the same Execute undoes and redoes.
		/// </summary>
		private void Swap(Stack<Command> from, Stack<Command> to)
		{
			// When there is nothing to undo or redo, this does nothing, not even a redraw.
			if (from.Count == 0)
			{
				return;
			}
			Command command = from.Pop();
			command.Execute();
			to.Push(command);
			RedrawSheet();
			// The owner is told after each undo or redo, as after a stroke, so whatever it draws
			// from the graphics stays current.
			update.DynamicInvoke();
		}
		#endregion Undo

		#region Event Handlers
		private void AddMode(string text, Drawing mode)
		{
			ToolStripButton button = new ToolStripButton(text);
			button.Tag = mode;
			button.Click += new EventHandler(mode_Click);
			toolStrip.Items.Add(button);
		}

		private void mode_Click(object sender, EventArgs e)
		{
			foreach (ToolStripButton button in toolStrip.Items)
			{
				// Only the clicked mode button stays checked.
				button.Checked = button == sender;
			}
			drawing = (Drawing)((ToolStripButton)sender).Tag;
		}

		private void GraphicEditor_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.Z)
			{
				Undo();
			}
			else if (e.Control && e.KeyCode == Keys.Y)
			{
				Redo();
			}
		}

		private void paletteNum_ValueChanged(object sender, EventArgs e)
		{
			RedrawSheet();
		}

		private void sheetPicture_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawImage(sheetImage, 0, 0);
			e.Graphics.DrawRectangle(Pens.Red, subtile % 16 * 8 * sheetZoom, subtile / 16 * 8 * sheetZoom, 8 * sheetZoom - 1, 8 * sheetZoom - 1);
		}

		private void sheetPicture_MouseDown(object sender, MouseEventArgs e)
		{
			// The cell comes from the click: (40, 20) at 16 pixels a cell is row 1, column 2,
			// which is subtile 18. Cells past count in the last row are ignored.
			int n = e.Y / (8 * sheetZoom) * 16 + e.X / (8 * sheetZoom);
			if (n < count)
			{
				subtile = n;
				sheetPicture.Invalidate();
				subtilePicture.Invalidate();
			}
		}

		private void subtilePicture_Paint(object sender, PaintEventArgs e)
		{
			using (Bitmap image = Do.PixelsToImage(SubtilePixels(subtile, zoom), 8 * zoom, 8 * zoom))
			{
				e.Graphics.DrawImage(image, 0, 0);
			}
			// Grid lines between the 8 cells are drawn over the image.
			for (int i = 1; i < 8; i++)
			{
				e.Graphics.DrawLine(Pens.Gray, i * zoom, 0, i * zoom, 8 * zoom);
				e.Graphics.DrawLine(Pens.Gray, 0, i * zoom, 8 * zoom, i * zoom);
			}
		}

		/// <summary>
		/// A stroke starts: the bytes before it are kept for the undo stack.
		/// </summary>
		private void subtilePicture_MouseDown(object sender, MouseEventArgs e)
		{
			// drawingStroke stays unset for other buttons, so MouseMove and MouseUp ignore them
			// too.
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			// The copy is taken before Apply, so the undo step holds the bytes from before the
			// first pixel changed.
			before = Bits.Copy(graphics);
			changed = false;
			drawingStroke = true;
			Apply(e.X / zoom, e.Y / zoom);
			subtilePicture.Invalidate();
		}

		private void subtilePicture_MouseMove(object sender, MouseEventArgs e)
		{
			// Only Draw and Erase follow the mouse; the other modes act once per press.
			if (drawingStroke && (drawing == Drawing.Draw || drawing == Drawing.Erase))
			{
				Apply(e.X / zoom, e.Y / zoom);
				subtilePicture.Invalidate();
			}
		}

		/// <summary>
		/// A stroke ends: if it changed the graphics it goes on the undo stack and the owner is told.
		/// </summary>
		private void subtilePicture_MouseUp(object sender, MouseEventArgs e)
		{
			if (!drawingStroke)
			{
				return;
			}
			drawingStroke = false;
			if (!changed)
			{
				return;
			}
			undoStack.Push(new GraphicEdit(graphics, before));
			// A new edit drops the redo history.
			redoStack.Clear();
			RedrawSheet();
			update.DynamicInvoke();
		}

		private void palettePicture_Paint(object sender, PaintEventArgs e)
		{
			for (int c = 0; c < 16; c++)
			{
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(paletteSet.Palettes[palette][c])))
				{
					e.Graphics.FillRectangle(brush, c * swatch, 0, swatch, 2 * swatch);
				}
			}
			// Two nested outlines, white and then black inside it, mark the chosen colour.
			e.Graphics.DrawRectangle(Pens.White, color * swatch, 0, swatch - 1, 2 * swatch - 1);
			e.Graphics.DrawRectangle(Pens.Black, color * swatch + 1, 1, swatch - 3, 2 * swatch - 3);
		}

		/// <summary>
		/// A left click chooses the colour index to draw with.
		/// </summary>
		private void palettePicture_MouseDown(object sender, MouseEventArgs e)
		{
			// e.X / swatch < 16 keeps color within the 16 palette entries.
			if (e.Button == MouseButtons.Left && e.X / swatch < 16)
			{
				color = e.X / swatch;
				palettePicture.Invalidate();
			}
		}
		#endregion Event Handlers
	}
}
