namespace MAPJESTER
{
	/// <summary>
	/// A 16x16 tile made of four 8x8 subtiles: 0 at (0,0), 1 at (8,0), 2 at (0,8), 3 at (8,8).
	/// </summary>
	public class Tile
	{
		public int Index;
		public Subtile[] Subtiles = new Subtile[4];
		public bool Mirror { get; set; }
		public bool Invert { get; set; }

		public Tile(int index)
		{
			Index = index;
		}

		/// <summary>
		/// The tile's 256 ARGB values, row by row, flipped as Mirror and Invert say.
		/// </summary>
		public int[] Pixels
		{
			get
			{
				int[] pixels = new int[16 * 16];
				for (int i = 0; i < 4; i++)
				{
					if (Subtiles[i] == null)
						continue;
					for (int y = 0; y < 8; y++)
					{
						for (int x = 0; x < 8; x++)
						{
							int px = i % 2 * 8 + x;
							int py = i / 2 * 8 + y;
							if (Mirror) px = 15 - px;
							if (Invert) py = 15 - py;
							pixels[py * 16 + px] = Subtiles[i].Pixels[y * 8 + x];
						}
					}
				}
				return pixels;
			}
		}
	}

	/// <summary>
	/// An 8x8 subtile: the graphic it shows, with its palette, priority and flips, and its 64
	/// ARGB pixels.
	/// </summary>
	public class Subtile
	{
		public int Index;
		public byte Palette;
		public bool Priority1;
		public bool Mirror;
		public bool Invert;
		public int[] Pixels = new int[8 * 8];
	}
}
