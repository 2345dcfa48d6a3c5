using System.Drawing;

namespace MAPJESTER
{
	// SKELETON (issue 5): declared so the program builds; the drawing belongs to issue 5.
	public class Overlay
	{
		/// <summary>
		/// Draws grid lines every unit (in pixels, before zoom) over an area of the given size.
		/// </summary>
		public void DrawTileGrid(Graphics g, Color color, Size size, Size unit, int zoom)
		{
			using (Pen pen = new Pen(color))
			{
				for (int y = unit.Height * zoom; y < size.Height; y += unit.Height * zoom)
					g.DrawLine(pen, 0, y, size.Width, y);
				for (int x = unit.Width * zoom; x < size.Width; x += unit.Width * zoom)
					g.DrawLine(pen, x, 0, x, size.Height);
			}
		}
	}
}
