using System.Drawing;

namespace MAPJESTER
{
	/// <summary>
	/// The layers of a map: the tile words of each layer, their tiles and the drawn pixels.
	/// </summary>
	public abstract class Tilemap
	{
		protected Tilemap()
		{
		}

		public abstract int Width_p { get; set; }
		public abstract int Height_p { get; set; }
		public abstract Size Size { get; }
		public abstract Size Size_p { get; }
		public abstract byte[][] Tilemaps_Bytes { get; set; }
		public abstract Tile[][] Tilemaps_Tiles { get; set; }
		public abstract int[] Pixels { get; }
		public abstract void Assemble();
		public abstract int GetPixelLayer(int x, int y);
		public abstract int[] GetPixels(int layer, Point p, Size s);
		public abstract int[] GetPixels(Point p, Size s);
		public abstract int[] GetPriority1Pixels();
		public abstract int GetTileNum(int layer, int x, int y);
		public abstract int GetTileNum(int layer, int x, int y, bool ignoretransparent);
		public abstract void SetTileNum(int tileNum, int layer, int x, int y);
		public abstract void RedrawTilemap();
	}
}
