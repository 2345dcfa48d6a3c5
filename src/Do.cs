using System;
using System.Drawing;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public static class Do
	{
		public static Subtile DrawSubtile(ushort tile, byte palette, byte[] graphics, int[][] palettes, byte format) { throw new NotImplementedException(); }
		public static void PixelsToPixels(int[] src, int[] dst, int dstWidth, Rectangle dstRect, bool transparent = false) { throw new NotImplementedException(); }
		public static void FlipHorizontal(int[] pixels, int width, int x, int y, int w, int h) { throw new NotImplementedException(); }
		public static void FlipVertical(int[] pixels, int width, int x, int y, int w, int h) { throw new NotImplementedException(); }
		public static Bitmap PixelsToImage(int[] pixels, int width, int height) { throw new NotImplementedException(); }
	}
}
