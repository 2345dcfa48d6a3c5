using System;
using System.Drawing;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Shows a palette set as rows of 16 colour swatches; a click on a swatch picks a new colour
	/// for it through a colour dialog.
	/// </summary>
	public class PaletteEditor : Form
	{
		private const int swatch = 20;

		private Delegate update;
		private PaletteSet paletteSet;
		private int count;
		private int start;
		private int rows;

		private PictureBox picture;

		public PaletteEditor(Delegate update, PaletteSet paletteSet, int count, int start, int rows)
		{
			Text = "Palette Editor";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			picture = new PictureBox();
			picture.Location = new Point(0, 0);
			picture.Paint += new PaintEventHandler(picture_Paint);
			picture.MouseClick += new MouseEventHandler(picture_MouseClick);
			Controls.Add(picture);
			Reload(update, paletteSet, count, start, rows);
		}

		/// <summary>
		/// Shows rows palettes of the set, starting with palette start; only the first count exist.
		/// </summary>
		public void Reload(Delegate update, PaletteSet paletteSet, int count, int start, int rows)
		{
			this.update = update;
			this.paletteSet = paletteSet;
			this.count = count;
			this.start = start;
			this.rows = rows;
			picture.Size = new Size(16 * swatch, rows * swatch);
			ClientSize = picture.Size;
			picture.Invalidate();
		}

		#region Event Handlers
		private void picture_Paint(object sender, PaintEventArgs e)
		{
			for (int row = 0; row < rows && row < count; row++)
			{
				for (int c = 0; c < 16; c++)
				{
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(paletteSet.Palettes[start + row][c])))
						e.Graphics.FillRectangle(brush, c * swatch, row * swatch, swatch, swatch);
					e.Graphics.DrawRectangle(Pens.Black, c * swatch, row * swatch, swatch - 1, swatch - 1);
				}
			}
		}

		private void picture_MouseClick(object sender, MouseEventArgs e)
		{
			int row = e.Y / swatch;
			int c = e.X / swatch;
			if (row >= rows || row >= count || c >= 16)
			{
				return;
			}
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.FullOpen = true;
				dialog.Color = Color.FromArgb(paletteSet.Palettes[start + row][c]);
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					SetColor(start + row, c, dialog.Color);
				}
			}
		}
		#endregion Event Handlers

		/// <summary>
		/// Puts color, rounded to the 15 bits a palette word holds, into the set and tells the owner.
		/// </summary>
		private void SetColor(int palette, int index, Color color)
		{
			int r = color.R >> 3;
			int g = color.G >> 3;
			int b = color.B >> 3;
			paletteSet.Palettes[palette][index] = Color.FromArgb(r << 3, g << 3, b << 3).ToArgb();
			picture.Invalidate();
			update.DynamicInvoke();
		}
	}
}
