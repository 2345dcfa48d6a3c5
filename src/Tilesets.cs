using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Drawing;

namespace MAPJESTER
{
    public class Tileset {

        Location location;

        TilesetPack tilesetPack;
        public TilesetType Type;

        GraphicsPack graphicsPack;

        byte[] graphics;
        byte[] graphicsL3;

        byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

        public PaletteSet paletteSet;

        public byte[] Tileset_bytes 
        { 
            get { 
                return tilesets_bytes[0]; 
            } 
            set { 
                tilesets_bytes[0] = value; 
            } 
        }

        public byte[][] Tilesets_bytes
        {
            get { return tilesets_bytes; }
            set { tilesets_bytes = value; }
        }

        public byte[] Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }
        public byte[] GraphicsL3
        {
            get { return graphicsL3; }
            set { graphicsL3 = value; }
        }

        byte[] palette_bytes = new byte[128];

        // List of Tiles
        public Tile[] Tileset_tiles
        {
            get { return tilesets_tiles[0]; }
            set { tilesets_tiles[0] = value; }
        }

        public Tile[][] Tilesets_tiles
        {
            get { return tilesets_tiles; }
            set { tilesets_tiles = value; }
        }

        // List of Tiles
        private Tile[][] tilesets_tiles = new Tile[2][];  // Tileset pics for L1 and L2

        private byte[][] tilesets_bytes = new byte[2][];

        public Tileset(Location location, PaletteSet paletteSet) {
            this.location = location;
            this.paletteSet = paletteSet;

            int tilesetPtr = 0;

            // Tileset pointer for Level1
            tilesetPack = Model.TilesetPacks[location.TilesetPackIndex];
            // Each L1 entry is a 24-bit pointer, 3 bytes wide, so entry 2 is read at 0xD0006;
            // subtracting 0xC00000 turns the pointer into an offset in the image.
            tilesetPtr = Bits.GetInt24(rom, tilesetPack.TilesetL1 * 0x3 + 0xD0000) - 0xC00000;
            tilesets_bytes[0] = Comp.DecompressSD3_TILESETS(rom, tilesetPtr);

            // Tileset pointer for Level2
            tilesetPtr = Bits.GetInt24(rom, tilesetPack.TilesetL2 * 0x3 + 0xD00D8) - 0xC00000;
            // The L2 pointers sit in a second 3-byte table starting at 0xD00D8.
            tilesets_bytes[1] = Comp.DecompressSD3_TILESETS(rom, tilesetPtr);

            // Graphics Pack (4 pointers)
            graphicsPack = tilesetPack.GraphicsPack;

            // Graphics Packs (4 blocks of graphics)
            graphics = new byte[0x10000];
            // Graphics Block pointers (4 blocks)
            int gtr_ptr = 0;

            foreach (int index in graphicsPack.Graphics_indexes)
            {
                // An index of 0xFFFE marks an empty slot, so nothing is copied and the write
                // position stays put.
                if (index == 0xFFFE)
                    continue;

                // Decompress the graphics
                byte[] gtr = Comp.DecompressSD3_GRAPHICS(rom, index);

                // Blocks are packed back to back from 0x1000 on, so all of them together must fit
                // in the 0x10000 buffer.
                gtr.CopyTo(graphics, gtr_ptr + 0x1000);

                gtr_ptr += gtr.Length;
            }

            // Animated Tiles
            int animatedPtrs = Bits.GetShort(rom, tilesetPack.Animation * 0x2 + 0xCFC00) + 0xC0000;
            // The animation list ends at a 0xFF byte.
            while (rom[animatedPtrs] != 0xFF)
            {
                // Entries with top bits 01 are 3 bytes long and bits 10 mark 1-byte entries; both
                // are stepped over without copying.
                if ((rom[animatedPtrs] & 0xC0) == 0x40)
                {
                    animatedPtrs += 0x3;
                    continue;
                }
                if ((rom[animatedPtrs] & 0xC0) == 0x80)
                {
                    animatedPtrs += 0x1;
                    continue;
                }
                // Bits 4-5 pick one of four words in the table at 0xFEFAE, giving the number of
                // bytes to copy.
                int group = (((rom[animatedPtrs] >> 4) & 3) * 2);
                int frames = Bits.GetShort(rom, 0xFEFAE + group);
                // Write to pointer
                int Gfx_Loc = (rom[animatedPtrs] & 0xF) * 0x80 + 0x6800;
                // Steps past the header byte and the byte after it.
                animatedPtrs += 0x2;

                // The sequence offset is relative to 0x370000.
                int tileSeq = Bits.GetShort(rom, animatedPtrs) + 0x370000;
                animatedPtrs += 0x2;


                // Copy the data
                Buffer.BlockCopy(rom, tileSeq, graphics, Gfx_Loc, frames);
            }

            // Create the Map_tiles list
            tilesets_tiles[0] = new Tile[256];
            tilesets_tiles[1] = new Tile[256];
            for (int layer = 0; layer < 2; layer++)
            {
                for (int i = 0; i < tilesets_tiles[layer].Length; i++)
                {
                    tilesets_tiles[layer][i] = new Tile(i);
                }
            }

            // The Tile objects must exist first, because DrawTileset fills their Subtiles in
            // place.
            DrawTileset(tilesets_bytes[0], tilesets_tiles[0], graphics, 0x20);
            DrawTileset(tilesets_bytes[1], tilesets_tiles[1], graphics, 0x20);
        }

        public void DrawTileset(byte[] src, Tile[] dst, byte[] graphics, byte format)
        {
            int src_i = 0;
            // For each tile in the dst tileset;
            for (int i = 0; i < dst.Length; i++)
            {
                // For each subtile in the dst
                for (int j = 0; j < 0x4; j++)
                {
                    // Get the word from the src
                    ushort value = (ushort)(Bits.GetShort(src, src_i) & 0x3FF);
                    // The high byte of each word holds the palette, while only the low 10 bits
                    // choose the graphic; each tile takes 4 words, so 256 tiles read 2048 bytes.
                    byte palette = src[src_i + 1];

                    // Draw the subtile
                    Subtile subtile = Do.DrawSubtile(value, palette, graphics, paletteSet.Palettes, format);

                    dst[i].Subtiles[j] = subtile;

                    src_i += 2;
                }
            }
        }

        /// <summary>
        /// The reverse of the four-argument DrawTileset: each tile's four subtiles back into their
        /// words, the graphic number in bits 0-9 and then vhopppcc.
        /// </summary>
        public void DrawTileset(Tile[] src, byte[] dst)
        {
            int dst_i = 0;
            for (int i = 0; i < src.Length; i++)
            {
                for (int j = 0; j < 0x4; j++)
                {
                    Subtile subtile = src[i].Subtiles[j];
                    int value = (subtile.Index & 0x3FF) | (subtile.Palette & 0x7) << 10;
                    if (subtile.Priority1) value |= 0x2000;
                    if (subtile.Mirror) value |= 0x4000;
                    if (subtile.Invert) value |= 0x8000;
                    Bits.SetShort(dst, dst_i, value);
                    dst_i += 2;
                }
            }
        }

        public void RedrawTilesets()
        {
            if (tilesets_tiles[0] != null)
            {
                DrawTileset(tilesets_bytes[0], tilesets_tiles[0], graphics, 0x20);
            }
            if (tilesets_tiles[1] != null)
            {
                DrawTileset(tilesets_bytes[1], tilesets_tiles[1], graphics, 0x20);
            }
        }

        public void RedrawTilesets(int layer)
        {
            byte format = (byte)(layer == 2 ? 0x10 : 0x20);
            byte[] gfxSet = layer == 2 ? graphicsL3 : graphics;

            if (layer < tilesets_tiles.Length && tilesets_tiles[layer] != null)
            {
                DrawTileset(tilesets_bytes[layer], tilesets_tiles[layer], gfxSet, format);
            }
        }


        /// <summary>
        /// Writes the layer's words and the graphics blocks back to their compressed blocks in the
        /// ROM, then redraws the layer's tiles from the words and the current graphics. The
        /// tileset has no L3 words, so for layer 2 only the graphics are written.
        /// </summary>
        public void Assemble(int width, int layer)
        {
            AssembleWords(layer);
            AssembleGraphics();
            RedrawTilesets(layer);
        }

        /// <summary>
        /// Assemble(width, layer) for L1 and L2, the graphics written once.
        /// </summary>
        public void Assemble(int width)
        {
            for (int layer = 0; layer < tilesets_tiles.Length; layer++)
                AssembleWords(layer);
            AssembleGraphics();
            for (int layer = 0; layer < tilesets_tiles.Length; layer++)
                RedrawTilesets(layer);
        }

        private void AssembleWords(int layer)
        {
            if (layer >= tilesets_tiles.Length)
                return;
            DrawTileset(tilesets_tiles[layer], tilesets_bytes[layer]);
            int offset;
            if (layer == 0)
                offset = Bits.GetInt24(rom, tilesetPack.TilesetL1 * 0x3 + 0xD0000) - 0xC00000;
            else
                offset = Bits.GetInt24(rom, tilesetPack.TilesetL2 * 0x3 + 0xD00D8) - 0xC00000;
            // As with the tilemaps, a layer is written only when its words differ from the block's.
            if (!tilesets_bytes[layer].SequenceEqual(Comp.DecompressSD3_TILESETS(rom, offset)))
                Model.Compress(tilesets_bytes[layer], rom, true, offset, offset + Comp.BlockSize(rom, offset), tilesets_bytes[layer].Length, "tileset L" + (layer + 1));
        }

        private void AssembleGraphics()
        {
            // The blocks lie back to back from 0x1000 on, each as long as it decompresses to,
            // the way the ctor copied them.
            int gtr_ptr = 0x1000;
            foreach (int index in graphicsPack.Graphics_indexes)
            {
                if (index == 0xFFFE)
                    continue;
                int offset = Bits.GetInt24(rom, (index & 0x1FFF) * 0x3 + 0xD02D0) - 0xC00000;
                byte[] stored = Comp.DecompressSD3_GRAPHICS(rom, index);
                int length = stored.Length;
                byte[] block = Bits.GetBytes(graphics, gtr_ptr, length);
                if (!block.SequenceEqual(stored))
                    Model.Compress(block, rom, true, offset, offset + Comp.BlockSize(rom, offset), length, "graphics block " + index.ToString("X4"));
                gtr_ptr += length;
            }
        }

        public int GetTileNum(int layer, int x, int y)
        {
            if (layer < tilesets_tiles.Length)
            {
                // Tiles are laid out 16 per row, so (3, 2) is tile 35.
                return tilesets_tiles[layer][x + y * 16].Index;
            }
            return 0;
        }

        public int GetTileNum(int x, int y)
        {
            return tilesets_tiles[0][x + y * 16].Index;
        }

        public void Clear(int count)
        {
        }
    }
}
