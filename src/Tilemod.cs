/*
 * Decodes a tilemod entry from the shared ROM image into fields and can write those fields back to
 * it. The constructor calls Disassemble straight away, so Model.ROM must be loaded before any
 * instance is made. A header holds a RAM address and a packed x/y position. It also holds a
 * pointer to a block whose first two bytes give the width and height in tiles. A LocationTilemap
 * attached through Tilemap supplies the pixels for Image and the bytes that UpdateTilemaps copies.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Tilemod class represents the (MemoryAddress [tilemap])
	/// script that loads a region of tilemap data from a 
	/// rectangle in the tilemap into RAM.
	/// </summary>
	[System.Serializable]
	public class Tilemod
	{
		public int Layer;
		public int MemoryAddress;
		public int MemoryMin;
		public int MemoryMax;		
		public int TilemapOffset;
		
		private int x;
		private int y;
		private int width = 1;
		private int height = 1;
		private byte[] tilemap_bytes;
		
		[NonSerialized]
		private LocationTilemap tilemap;
		[NonSerialized]
		private Bitmap image;
		public int Offset;
		
		public Tilemod(int offset, int layer)
		{
			Offset = offset;
			Layer = layer;
			
			Disassemble();
		}

		/// <summary>
		/// The first header byte plus 0x7E2F00 is the RAM address. The second holds MemoryMax in
		/// its low nibble and MemoryMin in its high one. The next two bytes give x and y in their
		/// low six bits, while their top two bits add to the pointer. For example, 0b01000101 gives
		/// x = 5 and adds 0x40 &lt;&lt; 12 = 0x40000.
		/// </summary>
		public void Disassemble() 
		{
			int index = Offset;
			MemoryAddress = rom[index++] + 0x7E2F00;
			MemoryMax = rom[index] & 0x0F;
			MemoryMin = (rom[index++]) >> 4;

			int addr_left = (rom[index] & 0b11000000) << 12;
			this.x = (rom[index++] & 0b00111111);
			int addr_top = (rom[index] & 0b11000000) << 10;
			this.y = (rom[index++] & 0b00111111);
			
			int offset = Bits.GetShort(rom, index);
			// The summed pointer plus 0x200000 indexes the ROM for the size bytes, and
			// TilemapOffset keeps it with 0xC00000 added.
			int addr_tilemap = addr_left + addr_top + offset + 0x200000;
			index = addr_tilemap;
			TilemapOffset = addr_tilemap + 0xC00000;
			
			width = rom[index] & 0b00111111;
			height = rom[++index] & 0b00111111;
		}

		// Writes this Tilemod back to ROM
		public void Assemble()
		{
			int index = Offset;
			rom[index++] = (byte)(MemoryAddress - 0x7E2F00);
			rom[index] = (byte)MemoryMax;
			rom[index++] |= (byte)(MemoryMin << 4);
			rom[index] = (byte)((TilemapOffset >> 12) & 0b11000000);
			rom[index++] |= (byte)x;
			rom[index] = (byte)((TilemapOffset >> 10) & 0b11000000);
			rom[index++] |= (byte)y;
			Bits.SetShort(rom, index, TilemapOffset & 0x0000FFFF);
			index = TilemapOffset - 0xC00000;
			rom[index] = (byte)width;
			rom[index+1] = (byte)height;
		}

		private byte[] rom
		{
			get { return Model.ROM; }
			set { Model.ROM = value; }
		}

		private Rectangle region 
		{
			get { return new Rectangle(this.location, this.size); }
		}

		private Point location
		{
			get { return new Point(x, y); }
		}

		private Size size
		{
			get { return new Size(width, height); }
		}

		public LocationTilemap Tilemap
		{
			get { return tilemap; }
			set { tilemap = value; }
		}

		// Converts the pixel data into an image
		public Bitmap Image 
		{
			get 
			{
				// Built once and then cached; set Image to null to rebuild it, always 1024 pixels
				// wide.
				if (image == null && tilemap != null) 
				{
					image = Do.PixelsToImage(tilemap.Pixels, 1024, height*16);
				}
				return image;
			}
			set { image = value; }
		}

		public int X
		{
			get { return x; }
			set { x = value; }
		}

		public int Y
		{
			get { return y; }
			set { y = value; }
		}

		/// <summary>
		/// The width of this Tilemod in tiles.
		/// </summary>
		public int Width 
		{
			get { return this.width; }
			set 
			{ 
				// Keeps two bytes per tile, and Array.Resize creates the array if it was null.
				this.width = value; 
				System.Array.Resize(ref tilemap_bytes, width * height * 2);
			}
		}
		
		/// <summary>
		/// The height of this Tilemod in tiles.
		/// </summary>
		public int Height 
		{
			get { return this.height; }
			set 
			{ 
				this.height = value; 
				System.Array.Resize(ref tilemap_bytes, width * height * 2);
			}
		}
		/// <summary>
		/// Returns length of this script, in bytes.
		/// </summary>
		public int Length 
		{ 
			get 
			{
				// The length is 3, plus 1 if not 1x1, plus one byte per tile, plus the tile count
				// divided by 8 rounded up, so a 3x3 gives 3+1+9+2 = 15.
				int length = 3;
				if (Width != 1 || Height != 1) 
				{
					length += 1;
				}
				length += Width * Height;
				length += (Width*Height) / 8;
				if ((Width*Height) % 8 != 0) { length += 1; }
				return length;
			}
		}

		public byte[] Tilemap_bytes
		{
			get { return tilemap_bytes; }
			set { tilemap_bytes = value; }
		}

		// Copys the bytes from the Tilemap to this Tilemod
		public void UpdateTilemaps()
		{
			if (tilemap_bytes == null) { return; }
			
			for (int j = 0; j < height; j++) 
			{
				for (int i = 0; i < width; i++) 
				{
					tilemap_bytes[j*width+i] = tilemap.Tilemaps_Bytes[0][j*width+i];
				}
			}
		}

		public void Clear()
		{
			if (tilemap_bytes != null) System.Array.Clear(tilemap_bytes, 0, tilemap_bytes.Length);
		}

		public Tilemod Copy(Location location, Tileset tileset)
		{
			// Re-reads the ROM at the same offset and layer instead of copying this object's
			// fields.
			Tilemod result = new Tilemod(this.Offset, this.Layer);

			return result;
		}

		public bool WithinBounds (int x, int y) {
			// Bounds are half-open, so with x = 2 and width 3, columns 2 to 4 match.
			if (x >= this.x && x < this.x + this.width && 
				y >= this.y && y < this.y + this.height) 
			{
				return true;
			}
			else return false;
		}
	}
}
