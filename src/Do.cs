using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MAPJESTER
{
	/// <summary>
	/// Drawing helpers on ARGB pixel arrays, where 0 is a transparent pixel.
	/// </summary>
	public static class Do
	{
		/// <summary>
		/// Decodes graphic number (tile &amp; 0x3FF), stored planar at tile * format in graphics
		/// (format 0x20: 4 bits a pixel, 0x10: 2 bits), into a subtile. palette is the high byte
		/// of the tileset word, vhopppcc: bits 2-4 the palette, bit 5 priority, bit 6 mirror, bit 7
		/// invert. Colour 0 stays 0, transparent.
		/// </summary>
		public static Subtile DrawSubtile(ushort tile, byte palette, byte[] graphics, int[][] palettes, byte format)
		{
			Subtile subtile = new Subtile();
			subtile.Index = tile & 0x3FF;
			subtile.Palette = (byte)((palette >> 2) & 7);
			subtile.Priority1 = (palette & 0x20) == 0x20;
			subtile.Mirror = (palette & 0x40) == 0x40;
			subtile.Invert = (palette & 0x80) == 0x80;

			int offset = subtile.Index * format;
			for (int y = 0; y < 8; y++)
			{
				for (int x = 0; x < 8; x++)
				{
					// Planes 0 and 1 are interleaved in the first 16 bytes, planes 2 and 3 in the
					// next 16.
					int bit = 7 - x;
					int colour = (graphics[offset + y * 2] >> bit) & 1;
					colour |= ((graphics[offset + y * 2 + 1] >> bit) & 1) << 1;
					if (format == 0x20)
					{
						colour |= ((graphics[offset + y * 2 + 16] >> bit) & 1) << 2;
						colour |= ((graphics[offset + y * 2 + 17] >> bit) & 1) << 3;
					}
					int px = subtile.Mirror ? 7 - x : x;
					int py = subtile.Invert ? 7 - y : y;
					subtile.Pixels[py * 8 + px] = colour == 0 ? 0 : palettes[subtile.Palette][colour];
				}
			}
			return subtile;
		}

		/// <summary>
		/// Copies src, dstRect's size, into dst (dstWidth pixels a row) at dstRect's place. With
		/// transparent set, a 0 in src keeps the pixel of dst.
		/// </summary>
		public static void PixelsToPixels(int[] src, int[] dst, int dstWidth, Rectangle dstRect, bool transparent = false)
		{
			for (int y = 0; y < dstRect.Height; y++)
			{
				for (int x = 0; x < dstRect.Width; x++)
				{
					int pixel = src[y * dstRect.Width + x];
					if (!transparent || pixel != 0)
						dst[(dstRect.Y + y) * dstWidth + dstRect.X + x] = pixel;
				}
			}
		}

		/// <summary>
		/// Mirrors the w by h area at (x, y) of pixels, a buffer width pixels wide.
		/// </summary>
		public static void FlipHorizontal(int[] pixels, int width, int x, int y, int w, int h)
		{
			for (int row = y; row < y + h; row++)
				Array.Reverse(pixels, row * width + x, w);
		}

		/// <summary>
		/// Turns the w by h area at (x, y) of pixels, a buffer width pixels wide, upside down.
		/// </summary>
		public static void FlipVertical(int[] pixels, int width, int x, int y, int w, int h)
		{
			int[] row = new int[w];
			for (int top = y, bottom = y + h - 1; top < bottom; top++, bottom--)
			{
				Array.Copy(pixels, top * width + x, row, 0, w);
				Array.Copy(pixels, bottom * width + x, pixels, top * width + x, w);
				Array.Copy(row, 0, pixels, bottom * width + x, w);
			}
		}

		/// <summary>
		/// An image of the first width * height pixels.
		/// </summary>
		public static Bitmap PixelsToImage(int[] pixels, int width, int height)
		{
			Bitmap image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < height; y++)
				Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
			image.UnlockBits(data);
			return image;
		}
	}
}
