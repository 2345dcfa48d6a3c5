using System.Drawing;

namespace MAPJESTER
{
	/// <summary>
	/// Draws the editors' markers over a map or tileset image. Positions are in 16x16 tiles.
	/// </summary>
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

		/// <summary>
		/// Marks every active position slot of every NPC; the NPC at SelectedNPC is drawn yellow.
		/// </summary>
		public void DrawNPCs(Graphics g, NPCMap npcMap)
		{
			for (int i = 0; i < npcMap.Count; i++)
			{
				NPC npc = npcMap.Npcs[i];
				for (int s = 0; s < 3; s++)
				{
					if (npc.Active[s])
						DrawMarker(g, npc.X[s], npc.Y[s], i == npcMap.SelectedNPC ? Color.Yellow : Color.Red);
				}
			}
		}

		/// <summary>
		/// Marks every exit at its tile; the exit at SelectedExit is drawn yellow.
		/// </summary>
		public void DrawExits(Graphics g, ExitPack exitPack)
		{
			for (int i = 0; i < exitPack.Exits.Count; i++)
			{
				Exit exit = exitPack.Exits[i];
				DrawMarker(g, exit.X, exit.Y, i == exitPack.SelectedExit ? Color.Yellow : Color.Cyan);
			}
		}

		/// <summary>
		/// Outlines the area the tilemod replaces.
		/// </summary>
		public void DrawTilemod(Graphics g, Tilemod tilemod)
		{
			using (Pen pen = new Pen(Color.Lime, 2))
				g.DrawRectangle(pen, tilemod.X * 16 + 1, tilemod.Y * 16 + 1, tilemod.Width * 16 - 2, tilemod.Height * 16 - 2);
		}

		// A half-transparent tile with a solid outline.
		private void DrawMarker(Graphics g, int x, int y, Color color)
		{
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(96, color)))
			using (Pen pen = new Pen(color, 2))
			{
				g.FillRectangle(brush, x * 16, y * 16, 16, 16);
				g.DrawRectangle(pen, x * 16 + 1, y * 16 + 1, 14, 14);
			}
		}
	}
}
