/*
 * Builds the layered pixel image of a location map from two compressed tilemap layers in the ROM,
 * lets single 16x16 tiles be edited and redrawn, and writes those edits back into the ROM. The
 * constructor and RedrawTilemap run the same pipeline: decompress the L1 and L2 words, optionally
 * overlay tilemods, turn each word into a Tile (CreateLayer), split each layer's subtiles into a
 * priority-0 and a priority-1 buffer, then compose the subscreen and finally the mainscreen in
 * back-to-front order. The mainscreen is composed after the subscreen because its color math
 * blends each layer pixel with the subscreen pixel at the same spot. All pixel buffers share one
 * row stride, Width_p (1024), while drawing only covers the Mask_width x Mask_height area of the
 * real map. SetTileNum redoes that pipeline for one tile, and Assemble compresses changed layers
 * back into their blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace MAPJESTER
{
    /// <summary>
    /// Fixed 64x64 tile grid (1024x1024 pixels) whose drawable part is limited by Mask_width and
    /// Mask_height; the active PrioritySet and the shared State flags decide which layers go to the
    /// mainscreen, the subscreen and color math.
    /// </summary>
    public class LocationTilemap : Tilemap
    {
        //SD3 tilemap: contains the tilemaps and tiles of a location map
        private State state = State.Instance;
        /// <summary>
        /// Supplies the TilemapPack (offsets, size, tilemods) and the DisableL1 flag that keeps L1
        /// off both screens.
        /// </summary>
        private Location location; //the location this tilemap belongs to
        private Tileset tileset; //the Tileset that this tilemap is drawn with
        private PaletteSet paletteSet; //the PaletteSet to use
        /// <summary>
        /// Set to TilemapType.Location in the constructor and not read again in this class.
        /// </summary>
        private TilemapType type;
        /// <summary>
        /// May be null; every progress report checks for null and WorkerReportsProgress first.
        /// </summary>
        private BackgroundWorker bgw; //BackgroundWorker to return status messages to the form
        /// <summary>
        /// Running progress total, raised by ReportProgressIncrement on each drawing step and reset
        /// to 0 at the end of a build.
        /// </summary>
        private int bgw_progress = 0;
        /// <summary>
        /// ROM indexes (pointer minus 0xC00000) of the L1 and L2 blocks; Assemble decompresses
        /// fresh copies from here and recompresses two bytes past them.
        /// </summary>
        private int[] offsets; //where the L1 and L2 maps were read from, and are written back to

        /// <summary>
        /// Grid size in tiles; it is also the row stride of every tilemap byte array and Tile
        /// array, whatever the map's real size.
        /// </summary>
        public int Width = 64;
        public int Height = 64;

        /// <summary>
        /// 64 tiles x 16 pixels = 1024, the row stride of every pixel buffer; the setter ignores
        /// its value.
        /// </summary>
        override public int Width_p { get { return Width * 16; } set { } } //width in pixels
        override public int Height_p { get { return Height * 16; } set { } } //height in pixels
        override public Size Size { get { return new System.Drawing.Size(Width, Height); } }
        override public Size Size_p { get { return new System.Drawing.Size(Width_p, Height_p); } }
        /// <summary>
        /// Only cells with x &lt; Mask_width and y &lt; Mask_height are drawn, composed or written
        /// back; the rest of the 64x64 grid is left blank.
        /// </summary>
        public int Mask_width = 64; //actual width (set by TilemapPack)
        public int Mask_height = 64; //actual height

        /// <summary>
        /// Two bytes per cell, row stride Width; slots 0 and 1 are filled from the ROM, slot 2 is
        /// only ever read by CreateLayer.
        /// </summary>
        private byte[][] tilemaps_Bytes = new byte[3][]; //array of layers that hold the tile numbers
        override public byte[][] Tilemaps_Bytes { get { return tilemaps_Bytes; } set { this.tilemaps_Bytes = value; } }
        /// <summary>
        /// Parallel to tilemaps_Bytes: index y * Width + x holds the Tile for that cell, or the
        /// slot stays null when its layer could not be built.
        /// </summary>
        private Tile[][] tilemaps_Tiles = new Tile[3][]; //array of layers that hold the actual subtile information
        override public Tile[][] Tilemaps_Tiles { get { return tilemaps_Tiles; } set { this.tilemaps_Tiles = value; } }
        /// <summary>
        /// Final composed image; a pixel value of 0 means transparent, which every copy routine
        /// skips.
        /// </summary>
        private int[] pixels = new int[1024 * 1024]; //the pixels of the assembled tilemap
        /// <summary>
        /// Allocated only when some subscreen layer is enabled; color math reads it, so it must be
        /// filled before the mainscreen.
        /// </summary>
        private int[] subscreen = null; //the pixels of the subscreen
        private int[] colorMath = null; //array used for color math operations
        /// <summary>
        /// Scratch tile buffer that GetTilePixels fills and returns by reference, so callers
        /// replace it with a fresh array after use to stop pixels carrying over.
        /// </summary>
        private int[] tile = new int[16 * 16]; //single tile (used as a buffer)
        private int[] tileColorMath = new int[16 * 16]; //single tile used for color math ops
        override public int[] Pixels { get { return pixels; } }

        /// <summary>
        /// Per-layer buffers split by each 8x8 subtile's Priority1 flag, in the full 1024-stride
        /// layout; they are the source for both screens and for GetPixels.
        /// </summary>
        private int[] L1Priority0 = new int[1024 * 1024]; //pixels to appear behind the main Sprite layer
        private int[] L1Priority1 = new int[1024 * 1024]; //appears ontop of main Sprites
        private int[] L2Priority0 = new int[1024 * 1024]; 
        private int[] L2Priority1 = new int[1024 * 1024];

        /// <summary>
        /// Its PrioritySet value picks the entry of prioritySets that every drawing decision reads.
        /// </summary>
        private TilesetPack tilesetPack; //holds priority set index
        private PrioritySet[] prioritySets;
        /// <summary>
        /// Indexes the shared Model.PrioritySets array, so the setter replaces that entry for every
        /// map using the same priority set.
        /// </summary>
        private PrioritySet prioritySet //currently prioritySet - adjustable based on tilesetPack index
        {
            get { return prioritySets[tilesetPack.PrioritySet]; }
            set { prioritySets[tilesetPack.PrioritySet] = value; }
        }

        //constructor
        public LocationTilemap(Location location, Tileset tileset, BackgroundWorker bgw) : base()
        {
            // Fields are set before any drawing because every later step reads tilesetPack,
            // prioritySets and tileset.
            this.location = location;
            this.tileset = tileset;
            this.type = TilemapType.Location;
            this.bgw = bgw;

            // The location's indexes select its tileset pack and palette set from the global Model
            // tables.
            tilesetPack = Model.TilesetPacks[location.TilesetPackIndex];
            paletteSet = Model.PaletteSets[location.PaletteSetIndex];
            prioritySets = Model.PrioritySets;

            //get the tilemap pack of the location
            TilemapPack tilemapPack = location.TilemapPack;
            // The pack's real map size bounds the drawn area inside the 64x64 grid.
            Mask_width = tilemapPack.MapWidth;
            Mask_height = tilemapPack.MapHeight;
            // Each 24-bit pointer minus 0xC00000 is the index into Model.ROM; both are kept for
            // Assemble.
            offsets = new int[] { tilemapPack.L1_offset - 0xC00000, tilemapPack.L2_offset - 0xC00000 };

            //get the sections map from the ROM
            int offset = tilemapPack.L1_offset - 0xC00000;
            // Decompresses each layer into Width x Height words, which CreateLayer then reads in
            // row order.
            tilemaps_Bytes[0] = Comp.DecompressSD3_TILEMAPS(Model.ROM, offset);
            
            offset = tilemapPack.L2_offset - 0xC00000;
            tilemaps_Bytes[1] = Comp.DecompressSD3_TILEMAPS(Model.ROM, offset);
            // Tilemods overwrite words in the decompressed bytes before tiles are built, so the
            // drawn map shows them while the ROM data stays unchanged.
            if (state.TileMods) { ApplyTilemods(); }

            //create the layers from the raw tilemap bytes
            CreateLayer(0);
            // Only layers 0 and 1 are built here; RedrawTilemap also calls CreateLayer(2), which
            // returns at once while that slot's bytes stay null.
            CreateLayer(1);

            // Fills the four priority buffers, which both screen builders copy from.
            DrawAllLayers();

            //create the subscreen
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL3 && state.Layer3 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenOBJ && state.NPCs)
            {
                // The subscreen array exists only when this condition holds; otherwise it stays
                // null and HaveSubscreen is used to avoid touching it.
                subscreen = new int[1024 * 1024];
                CreateSubscreen();
            }
            // Runs last so color math can read the finished subscreen.
            CreateMainscreen();

            // One final report after the mainscreen, then the counter returns to 0 so a later
            // build counts from scratch.
            if (bgw != null && bgw.WorkerReportsProgress) { bgw.ReportProgress(bgw_progress += ReportProgressIncrement(), "DRAWING LOCATION IMAGE"); }
            bgw_progress = 0;
        }

        /// <summary>
        /// Writes the edited L1 and L2 tiles back to their compressed blocks. An edited tile's
        /// word takes the tile's Index, Mirror and Invert and keeps the other bits of its word.
        /// Edits go into the layer as stored in the ROM, so the tiles a tilemod put on the map
        /// (State.TileMods) are not written with them. A layer without edits is left as it is,
        /// and a layer whose edits do not fit its block is not written: the message says so, and
        /// the map that is next built from the ROM no longer holds those edits.
        /// </summary>
        public override void Assemble()
        {
            // Only L1 and L2 are written back; slot 2 never comes from the ROM.
            for (int layer = 0; layer < 2; layer++)
            {
                // A layer that CreateLayer skipped has no tiles and nothing to write.
                if (tilemaps_Tiles[layer] == null) { continue; }
                // A fresh decompression of the block as it sits in the ROM, so tilemod words
                // present in tilemaps_Bytes do not reach it.
                byte[] stored = Comp.DecompressSD3_TILEMAPS(Model.ROM, offsets[layer]);
                // Copy of the drawn layer with the same edits applied; it replaces tilemaps_Bytes
                // only once the block has been written.
                byte[] edited = (byte[])tilemaps_Bytes[layer].Clone();
                bool changed = false;
                // Only the map's width x height words are stored; the decoded layer is 64 wide.
                byte[] block = new byte[Mask_width * Mask_height * 2];
                for (int y = 0; y < Mask_height; y++)
                {
                    for (int x = 0; x < Mask_width; x++)
                    {
                        // Cells are addressed with the 64-wide stride of the decoded layer, not
                        // Mask_width.
                        int placement = y * Width + x;
                        Tile tile = tilemaps_Tiles[layer][placement];
                        // Compared against the drawn bytes, which include any tilemod, so a tile
                        // taken from a tilemod does not count as an edit.
                        int word = Bits.GetShort(tilemaps_Bytes[layer], placement * 2);
                        // Bits 8-13 of the old word are kept, the low byte takes Index, bit 14
                        // Mirror and bit 15 Invert; e.g. old 0x2A05 with Index 7 and Mirror set
                        // gives 0x2A00 | 0x07 | 0x4000 = 0x6A07.
                        int newWord = (word & 0x3F00) | (tile.Index & 255) | (tile.Mirror ? 16384 : 0) | (tile.Invert ? 32768 : 0);
                        if (newWord != word)
                        {
                            Bits.SetShort(stored, placement * 2, newWord);
                            Bits.SetShort(edited, placement * 2, newWord);
                            changed = true;
                        }
                        // Packs every in-map word, edited or not, into the Mask_width-stride
                        // block; with Mask_width 40, cell (3,2) moves from placement 131 to block
                        // word 83.
                        Bits.SetShort(block, (y * Mask_width + x) * 2, Bits.GetShort(stored, placement * 2));
                    }
                }
                // Nothing is recompressed when no word changed, so an unedited layer keeps its
                // exact ROM bytes.
                if (!changed) { continue; }

                // The block follows the two bytes of width and height.
                int offsetStart = offsets[layer] + 2;
                // The room available is the size of the compressed block already there, found from
                // its own data.
                int offsetEnd = offsetStart + Comp.BlockSize(Model.ROM, offsetStart);
                // Compresses the packed block into the ROM between offsetStart and offsetEnd and
                // returns the compressed size; the string labels the layer in its message.
                int size = Model.Compress(block, Model.ROM, true, offsetStart, offsetEnd, block.Length, "L" + (layer + 1) + " tilemap");
                // Only when the result fits is the edited copy adopted, so the next Assemble
                // compares against what is really stored.
                if (offsetStart + size <= offsetEnd) { tilemaps_Bytes[layer] = edited; }
            }
        }
        #region Methods

        //this function updates the data in the Tilemap after a change has been made, instead of rebuilding the entire tilemap
        private void ChangeSingleTile(int layer, int placement, int tileNum, int x, int y)
        {
            //change the tile's pixels
            tilemaps_Tiles[layer][placement] = tileset.Tilesets_tiles[layer][tileNum];
            // The placed Tile is the tileset's own object, not a copy, so its Mirror and Invert
            // are whatever that object holds.
            Tile changedTile = tilemaps_Tiles[layer][placement];

            //select the arrays to draw to
            int[] priorityDst0 = null;
            int[] priorityDst1 = null;
            switch (layer)
            {
                case 0:
                    priorityDst0 = L1Priority0;
                    priorityDst1 = L1Priority1;
                    break;
                case 1:
                    priorityDst0 = L2Priority0;
                    priorityDst1 = L2Priority1;
                    break;
            }

            //clear misc pixel arrays
            ClearSingleTile(priorityDst0, x, y);
            ClearSingleTile(priorityDst1, x, y);

            //draw subtile based on its priority
            if (!changedTile.Subtiles[0].Priority1) { Do.PixelsToPixels(changedTile.Subtiles[0].Pixels, priorityDst0, this.Width_p, new Rectangle(x, y, 8, 8), true);} 
            else { Do.PixelsToPixels(changedTile.Subtiles[0].Pixels, priorityDst1, this.Width_p, new Rectangle(x, y, 8, 8), true); }
            
            if (!changedTile.Subtiles[1].Priority1) { Do.PixelsToPixels(changedTile.Subtiles[1].Pixels, priorityDst0, this.Width_p, new Rectangle(x + 8, y, 8, 8), true); }
            else { Do.PixelsToPixels(changedTile.Subtiles[1].Pixels, priorityDst1, this.Width_p, new Rectangle(x + 8, y, 8, 8), true); }
            
            if (!changedTile.Subtiles[2].Priority1) { Do.PixelsToPixels(changedTile.Subtiles[2].Pixels, priorityDst0, this.Width_p, new Rectangle(x, y + 8, 8, 8), true); }
            else { Do.PixelsToPixels(changedTile.Subtiles[2].Pixels, priorityDst1, this.Width_p, new Rectangle(x, y + 8, 8, 8), true); }
            
            if (!changedTile.Subtiles[3].Priority1) { Do.PixelsToPixels(changedTile.Subtiles[3].Pixels, priorityDst0, this.Width_p, new Rectangle(x + 8, y + 8, 8, 8), true);}
            else { Do.PixelsToPixels(changedTile.Subtiles[3].Pixels, priorityDst1, this.Width_p, new Rectangle(x + 8, y + 8, 8, 8), true); }

            //if the subscreen exists, also update the subscreen with the changed tile
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL3 && state.Layer3 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenOBJ && state.NPCs)
            {
                // The subscreen tile is rebuilt before the mainscreen tile because
                // DrawSingleMainscreenTile blends against it.
                ClearSingleTile(subscreen, x, y);
                DrawSingleSubscreenTile(x, y);
            }

            //now update the mainscreen with the changed tile
            ClearSingleTile(pixels, x, y);
            DrawSingleMainscreenTile(x, y);
        }
        /// <summary>
        /// x and y are the top-left pixel; each run of 16 writes moves down one row of stride
        /// Width_p, e.g. at (32,16) the 18th write lands at index 17 * 1024 + 33.
        /// </summary>
        private void ClearSingleTile(int[] arr, int x, int y)
        {
            //clears a single tile's pixels from an array
            int iter = 0;
            for (int p = 0; p < 16 * 16; p++)
            {
                arr[(y * this.Width_p) + x + iter] = 0;
                iter++;
                if (iter % 16 == 0)
                {
                    y++;
                    iter = 0;
                }
            }
        }
        /// <summary>
        /// Like ClearSingleTile but copies a 16x16 source in row order and skips zero pixels, so
        /// what is already in dest shows through the transparent ones.
        /// </summary>
        private void CopySingleTileToArray(int[] dest, int[] source, int width, int x, int y)
        {
            int iter = 0;
            for (int p = 0; p < 16 * 16; p++)
            {
                if (source[p] != 0) { dest[(y * width) + x + iter] = source[p]; }
                iter++;
                if (iter % 16 == 0)
                {
                    y++;
                    iter = 0;
                }
            }
        }
        /// <summary>
        /// Overlays source on dest within the map area only, skipping zero pixels; called in
        /// back-to-front order, so later layers cover earlier ones.
        /// </summary>
        private void CopyToPixelArray(int[] dest, int[] source)
        {
            // Mask area in pixels, e.g. a 40x30 map covers 640x480 pixels while the stride stays
            // 1024.
            Size imgSize = new Size((Mask_width * 16), (Mask_height * 16));
            for (int y = 0; y < imgSize.Height; y++)
            {
                for (int x = 0; x < imgSize.Width; x++)
                {
                    if (source[y * this.Width_p + x] != 0)
                    {
                        dest[y * this.Width_p + x] = source[y * this.Width_p + x];
                    }
                }
            }
            // Each overlay counts as one progress step.
            if (bgw != null && bgw.WorkerReportsProgress) { bgw.ReportProgress(bgw_progress += ReportProgressIncrement(), "DRAWING TILE MAP: mainscreen pixels"); }
        }
        /// <summary>
        /// Turns each 2-byte word of a layer into a Tile: the low byte selects the tileset tile
        /// whose four subtiles are shared by reference, bit 14 sets Mirror, bit 15 sets Invert, and
        /// bits 8-13 are not used here.
        /// </summary>
        private void CreateLayer(int layer)
        {
            // Without bytes or a tileset layer the Tile array stays null, which
            // DrawLayerByPriorityOne and Assemble check for.
            if (tilemaps_Bytes[layer] == null) { return; }
            if (tileset.Tilesets_tiles[layer] == null) { return; } //make sure the tileset is okay
            int iter = 0; //keeps track of where we are in the byte array
            // Every run allocates a new Tile array, so earlier edits to this layer's tiles are
            // dropped.
            tilemaps_Tiles[layer] = new Tile[Width * Height]; //make an array to hold the tile data
            int tileWord;

            int placement = 0;
            for (int y = 0; y < Height; y++) {
                for (int x = 0; x < Width; x++) {
                    
		        	//get the actual tile number
		        	placement = y * Width + x;
                    // Words are read in order, so byte offset iter always equals placement * 2.
                    tileWord = Bits.GetShort(tilemaps_Bytes[layer], iter);
		        	iter += 2;

                    // Only the low byte is kept, e.g. word 0xC105 gives tile 5 with Mirror and
                    // Invert both set.
                    tilemaps_Tiles[layer][placement] = new Tile(tileWord & 255);
		        	for (int s = 0; s < 4; s++) { tilemaps_Tiles[layer][placement].Subtiles[s] = tileset.Tilesets_tiles[layer][tileWord & 255].Subtiles[s]; }

                    tilemaps_Tiles[layer][placement].Mirror = (tileWord & 16384) == 16384;
                    tilemaps_Tiles[layer][placement].Invert = (tileWord & 32768) == 32768;
		        }
		    }
        }
        /// <summary>
        /// Builds the mainscreen back to front: background, L2 priority 0, L1 priority 0, L2
        /// priority 1, L1 priority 1. With a subscreen each layer is staged in colorMath, blended
        /// if its ColorMath flag is set, copied over pixels, and the stage is zeroed so one layer
        /// cannot leak into the next.
        /// </summary>
        private void CreateMainscreen()
        {
            if (HaveSubscreen())
            {
                // Allocated on first need, then only zeroed on later builds.
                if (colorMath == null) { colorMath = new int[(this.Width_p * this.Height_p)]; }
                else { Array.Clear(colorMath, 0, colorMath.Length); }

                //BG
                if (prioritySets[tilesetPack.PrioritySet].ColorMathBG && state.BG) 
                {
                    // For the background step colorMath is all zeros, and DoColorMath skips pixels
                    // that are zero.
                    DoColorMath(colorMath);
                    CopyToPixelArray(pixels, colorMath);
                    Array.Clear(colorMath, 0, colorMath.Length);
                }

                //L2, pri 0
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2)
                {
                    CopyToPixelArray(colorMath, L2Priority0);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL2) { DoColorMath(colorMath); }
                    CopyToPixelArray(pixels, colorMath);
                    Array.Clear(colorMath, 0, colorMath.Length);
                }

                //L1, pri 0
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && !location.DisableL1)
                {
                    CopyToPixelArray(colorMath, L1Priority0);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL1) { DoColorMath(colorMath); }
                    CopyToPixelArray(pixels, colorMath);
                    Array.Clear(colorMath, 0, colorMath.Length);
                }

                //L2, pri1
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2 && state.Priority1)
                {
                    CopyToPixelArray(colorMath, L2Priority1);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL2) { DoColorMath(colorMath); }
                    CopyToPixelArray(pixels, colorMath);
                    Array.Clear(colorMath, 0, colorMath.Length);
                }

                //L1, pri1
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && state.Priority1 && !location.DisableL1)
                {
                    CopyToPixelArray(colorMath, L1Priority1);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL1) { DoColorMath(colorMath); }
                    CopyToPixelArray(pixels, colorMath);
                    Array.Clear(colorMath, 0, colorMath.Length);
                }
            }
            else //no subscreen - draw everything to avoid gaps
            {
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { CopyToPixelArray(pixels, L2Priority0); }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && !location.DisableL1) { CopyToPixelArray(pixels, L1Priority0); }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { CopyToPixelArray(pixels, L2Priority1); }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && !location.DisableL1) { CopyToPixelArray(pixels, L1Priority1); }
            }
        }
        /// <summary>
        /// Same back-to-front order as the mainscreen, but only for layers flagged for the
        /// subscreen and with no blending.
        /// </summary>
        private void CreateSubscreen()
        {
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2) { CopyToPixelArray(subscreen, L2Priority0); }
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 && !location.DisableL1) { CopyToPixelArray(subscreen, L1Priority0); }
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2) { CopyToPixelArray(subscreen, L2Priority1); }
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 && !location.DisableL1) { CopyToPixelArray(subscreen, L1Priority1); }
        }
        /// <summary>
        /// Blends a staged layer with the subscreen in place, per channel, only where both pixels
        /// are non-zero. Adding: 200 + 100 = 300 clips to 255, or halved gives 100 + 50 = 150.
        /// Subtracting: 200 - 100 = 100, or 200 - 250 clips to 0. When ColorMathMinusSubscreen is
        /// neither 0 nor 1 the channels are kept and only the alpha becomes 255.
        /// </summary>
        private void DoColorMath(int[] layer)
        {
            int r, g, b;
            int minusSubscreen = prioritySets[tilesetPack.PrioritySet].ColorMathMinusSubscreen;
            int halfIntensity = prioritySets[tilesetPack.PrioritySet].ColorMathHalfIntensity;
            // Only the map area is blended; the 1024 stride is still used for indexes.
            Size imgSize = new Size((Mask_width * 16), (Mask_height * 16));

            for (int y = 0; y < imgSize.Height; y++)
            {
                for (int x = 0; x < imgSize.Width; x++)
                {
                    if (subscreen[(y * this.Width_p + x)] != 0 && layer[(y * this.Width_p + x)] != 0)
                    {
                        r = Color.FromArgb(layer[(y * this.Width_p + x)]).R;
                        g = Color.FromArgb(layer[(y * this.Width_p + x)]).G;
                        b = Color.FromArgb(layer[(y * this.Width_p + x)]).B;

                        if (minusSubscreen == 0)
                        {
                            if (halfIntensity == 1)
                            {
                                // Halving happens before the add, so each side adds at most 127
                                // and the sum stays within 255.
                                r /= 2;
                                g /= 2;
                                b /= 2;
                                r += (Color.FromArgb(subscreen[(y * this.Width_p + x)]).R / 2);
                                g += (Color.FromArgb(subscreen[(y * this.Width_p + x)]).G / 2);
                                b += (Color.FromArgb(subscreen[(y * this.Width_p + x)]).B / 2);
                            }
                            else
                            {
                                r += Color.FromArgb(subscreen[(y * this.Width_p + x)]).R;
                                g += Color.FromArgb(subscreen[(y * this.Width_p + x)]).G;
                                b += Color.FromArgb(subscreen[(y * this.Width_p + x)]).B;
                            }
                            if (r > 255) { r = 255; }
                            if (g > 255) { g = 255; }
                            if (b > 255) { b = 255; }
                        }
                        else if (minusSubscreen == 1)
                        {
                            if (halfIntensity == 1)
                            {
                                r /= 2;
                                g /= 2;
                                b /= 2;
                                r -= (Color.FromArgb(subscreen[(y * this.Width_p + x)]).R / 2);
                                g -= (Color.FromArgb(subscreen[(y * this.Width_p + x)]).G / 2);
                                b -= (Color.FromArgb(subscreen[(y * this.Width_p + x)]).B / 2);
                            }
                            else
                            {
                                r -= Color.FromArgb(subscreen[(y * this.Width_p + x)]).R;
                                g -= Color.FromArgb(subscreen[(y * this.Width_p + x)]).G;
                                b -= Color.FromArgb(subscreen[(y * this.Width_p + x)]).B;
                            }
                            if (r < 0) { r = 0; }
                            if (g < 0) { g = 0; }
                            if (b < 0) { b = 0; }
                        }
                        // Written back opaque, so a blended pixel can never turn transparent, even
                        // when every channel becomes 0.
                        layer[(y * this.Width_p + x)] = Color.FromArgb(255, r, g, b).ToArgb();
                    }
                }
            }
        }
        /// <summary>
        /// Same blend as DoColorMath for one 16x16 buffer in row order, paired with the subscreen
        /// pixel at (x + i, y + j); it reads the priority set on every pixel instead of caching it.
        /// </summary>
        private void DoColorMathOnSingleTile(int[] tile, int x, int y)
        {
            int r, g, b;
            for (int j = 0; j < 16; j++)
            {
                for (int i = 0; i < 16; i++)
                {
                    if (subscreen[(y + j) * this.Width_p + (x + i)] != 0 && tile[j * 16 + i] != 0)
                    {
                        r = Color.FromArgb(tile[j * 16 + i]).R;
                        g = Color.FromArgb(tile[j * 16 + i]).G;
                        b = Color.FromArgb(tile[j * 16 + i]).B;
                        if (prioritySets[tilesetPack.PrioritySet].ColorMathMinusSubscreen == 0)
                        {
                            if (prioritySets[tilesetPack.PrioritySet].ColorMathHalfIntensity == 1)
                            {
                                r /= 2;
                                g /= 2;
                                b /= 2;
                                r += Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).R / 2;
                                g += Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).G / 2;
                                b += Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).B / 2;
                            }
                            else
                            {
                                r += Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).R;
                                g += Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).G;
                                b += Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).B;
                            }
                            if (r > 255) { r = 255; }
                            if (g > 255) { g = 255; }
                            if (b > 255) { b = 255; }
                        }
                        else if (prioritySets[tilesetPack.PrioritySet].ColorMathMinusSubscreen == 1)
                        {
                            if (prioritySets[tilesetPack.PrioritySet].ColorMathHalfIntensity == 1)
                            {
                                r /= 2;
                                g /= 2;
                                b /= 2;
                                r -= Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).R / 2;
                                g -= Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).G / 2;
                                b -= Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).B / 2;
                            }
                            else
                            {
                                r -= Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).R;
                                g -= Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).G;
                                b -= Color.FromArgb(subscreen[(y + j) * this.Width_p + (x + i)]).B;
                            }
                            if (r < 0) { r = 0; }
                            if (g < 0) { g = 0; }
                            if (b < 0) { b = 0; }
                        }
                        tile[j * 16 + i] = Color.FromArgb(255, r, g, b).ToArgb();
                    }
                }
            }
        }
        /// <summary>
        /// Fills the four priority buffers; a layer is drawn when either screen uses it, and for L1
        /// the mainscreen use also needs DisableL1 off.
        /// </summary>
        private void DrawAllLayers()
        {
            //draw L1
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 || (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && !location.DisableL1))
            {
                DrawLayerByPriorityOne(L1Priority0, 0, false);
                DrawLayerByPriorityOne(L1Priority1, 0, true);
            }

            //draw L2
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL2 || prioritySets[tilesetPack.PrioritySet].MainscreenL2)
            {
                DrawLayerByPriorityOne(L2Priority0, 1, false);
                DrawLayerByPriorityOne(L2Priority1, 1, true);
            }
        }
        /// <summary>
        /// Draws into dst only the subtiles whose Priority1 equals priority, then flips the whole
        /// 16x16 cell if the tile is mirrored or inverted, so subtiles of the other priority are
        /// not in dst during that flip.
        /// </summary>
        private void DrawLayerByPriorityOne(int[] dst, int layer, bool priority)
        {
            // Refuses a buffer that is not the full 1024x1024 layout.
            if (dst.Length != this.Width_p * this.Height_p) { return; }
            if (tilemaps_Tiles[layer] == null) { return; }

            for (int y = 0; y < Mask_height; y++)
            {
                for (int x = 0; x < Mask_width; x++)
                {
                    int placement = (y * this.Width) + x;
                    for (int i = 0; i < 4; i++)
                    {
                        if (tilemaps_Tiles[layer][placement].Subtiles[i].Priority1 == priority)
                        {
                            // Subtile i sits at column i % 2 and row i / 2 of the cell; e.g. cell
                            // (2,1) with i = 3 starts at pixel (40,24).
                            int _x = x * 16 + i % 2 * 8;
                            int _y = y * 16 + i / 2 * 8;
                            Do.PixelsToPixels(tilemaps_Tiles[layer][placement].Subtiles[i].Pixels, dst, this.Width_p, new Rectangle(_x, _y, 8, 8));
                        }
                    }
                    
                    // The flip is applied in dst after the subtiles are drawn, which is why Mirror
                    // and Invert need no per-subtile handling.
                    if (tilemaps_Tiles[layer][placement].Mirror) { Do.FlipHorizontal(dst, this.Width_p, x * 16, y * 16, 16, 16); }
                    if (tilemaps_Tiles[layer][placement].Invert) { Do.FlipVertical(dst, this.Width_p, x * 16, y * 16, 16, 16); }
                }
            }
            // Each layer/priority pass counts as one progress step.
            if (bgw != null && bgw.WorkerReportsProgress) { bgw.ReportProgress(bgw_progress += ReportProgressIncrement(), "DRAWING TILE MAP: layer " + layer); }
        }
        /// <summary>
        /// Recomposes one 16x16 mainscreen area in the same order and with the same flags as
        /// CreateMainscreen, using GetTilePixels to cut the tile out of each priority buffer.
        /// </summary>
        private void DrawSingleMainscreenTile(int x, int y)
        {
            int transparencyRGB = Color.Black.ToArgb();
            // Fresh scratch buffers so nothing from a previous tile is carried in.
            tile = new int[tile.Length];
            tileColorMath = new int[tileColorMath.Length];

            //if the subscreen exists, color math must also be drawn for this tile
            if (HaveSubscreen())
            {
                //BG
                if (prioritySets[tilesetPack.PrioritySet].ColorMathBG && state.BG)
                {
                    // tileColorMath is all zeros here, so the blend changes nothing and no pixel
                    // is copied.
                    DoColorMathOnSingleTile(tileColorMath, x, y);
                    CopySingleTileToArray(pixels, tileColorMath, this.Width_p, x, y);
                    tileColorMath = new int[tileColorMath.Length];
                }
                else if (state.BG)
                {
                    CopySingleTileToArray(pixels, tileColorMath, this.Width_p, x, y);
                    tileColorMath = new int[tileColorMath.Length];
                }

                //L2, pri 0
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2)
                {
                    // tileColorMath now refers to the same array as tile, which is why both are
                    // replaced after the copy.
                    tileColorMath = GetTilePixels(L2Priority0, x, y);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL2) { DoColorMathOnSingleTile(tileColorMath, x, y); }
                    CopySingleTileToArray(pixels, tileColorMath, this.Width_p, x, y);
                    tileColorMath = new int[tileColorMath.Length];
                    tile = new int[tile.Length];
                }
                //L1, pri 0
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && !location.DisableL1)
                {
                    tileColorMath = GetTilePixels(L1Priority0, x, y);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL1) { DoColorMathOnSingleTile(tileColorMath, x, y); }
                    CopySingleTileToArray(pixels, tileColorMath, this.Width_p, x, y);
                    tileColorMath = new int[tileColorMath.Length];
                    tile = new int[tile.Length];
                }

                //L2, pri1
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2 && state.Priority1)
                {
                    tileColorMath = GetTilePixels(L2Priority1, x, y);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL2) { DoColorMathOnSingleTile(tileColorMath, x, y); }
                    CopySingleTileToArray(pixels, tileColorMath, this.Width_p, x, y);
                    tileColorMath = new int[tileColorMath.Length];
                    tile = new int[tile.Length];
                }

                //L1, pri1
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && state.Priority1 && !location.DisableL1)
                {
                    tileColorMath = GetTilePixels(L1Priority1, x, y);
                    if (prioritySets[tilesetPack.PrioritySet].ColorMathL1) { DoColorMathOnSingleTile(tileColorMath, x, y); }
                    CopySingleTileToArray(pixels, tileColorMath, this.Width_p, x, y);
                    tileColorMath = new int[tileColorMath.Length];
                    tile = new int[tile.Length];
                }
            }
            else //no subscreen - draw everything to avoid gaps
            {
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { CopySingleTileToArray(pixels, GetTilePixels(L2Priority0, x, y), this.Width_p, x, y); }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && !location.DisableL1) { CopySingleTileToArray(pixels, GetTilePixels(L1Priority0, x, y), this.Width_p, x, y); }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { CopySingleTileToArray(pixels, GetTilePixels(L2Priority1, x, y), this.Width_p, x, y); }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && !location.DisableL1) { CopySingleTileToArray(pixels, GetTilePixels(L1Priority1, x, y), this.Width_p, x, y); }
                // With the background shown, pixels still 0 after all layers are painted black.
                if (state.BG)
                {
                    for (int j = y; j < y + 16; j++) //clear any attempts to blend tiles
                    {
                        for (int i = x; i < x + 16; i++)
                        {
                            if (pixels[j * this.Width_p + i] == 0) { pixels[j * this.Width_p + i] = transparencyRGB; }
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Rebuilds one 16x16 subscreen area in CreateSubscreen's order, overlaying only non-zero
        /// pixels onto the area ChangeSingleTile has just cleared.
        /// </summary>
        private void DrawSingleSubscreenTile(int x, int y)
        {
            //L2, pri 0
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2)
            {
                tile = GetTilePixels(L2Priority0, x, y);
                CopySingleTileToArray(subscreen, tile, this.Width_p, x, y);
                tile = new int[tile.Length];
            }
            //L1, pri 0
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 && !location.DisableL1)
            {
                tile = GetTilePixels(L1Priority0, x, y);
                CopySingleTileToArray(subscreen, tile, this.Width_p, x, y);
                tile = new int[tile.Length];
            }

            //L2, pri1
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2)
            {
                tile = GetTilePixels(L2Priority1, x, y);
                CopySingleTileToArray(subscreen, tile, this.Width_p, x, y);
                tile = new int[tile.Length];
            }

            //L1, pri1
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 && !location.DisableL1)
            {
                tile = GetTilePixels(L1Priority1, x, y);
                CopySingleTileToArray(subscreen, tile, this.Width_p, x, y);
                tile = new int[tile.Length];
            }
        }
        /// <summary>
        /// Gives the test that decides whether the blending path, which reads subscreen, is taken.
        /// </summary>
        private bool HaveSubscreen()
        {
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenOBJ && state.NPCs) { return true; }
            return false;
        }
        /// <summary>
        /// Splits a progress total of 512 evenly over the steps counted here. E.g. no subscreen and
        /// both layers on both screens: 2 + 2 + 4 = 8, so each step adds 64 and eight steps (four
        /// layer passes and four overlays) reach 512.
        /// </summary>
        private int ReportProgressIncrement()
        {
            int divider = 0;
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 || prioritySets[tilesetPack.PrioritySet].MainscreenL1) { divider += 2; }
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL2 || prioritySets[tilesetPack.PrioritySet].MainscreenL2) { divider += 2; }
            if (HaveSubscreen()) //yes, there is a subscreen - create it
            {
                if (prioritySets[tilesetPack.PrioritySet].ColorMathBG && state.BG) { divider += 1; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { divider += 2; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1) { divider += 2; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2 && state.Priority1) { divider += 2; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1 && state.Priority1) { divider += 2; }
            }
            else //no subscreen - draw everything to avoid gaps
            {
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { divider += 1; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1) { divider += 1; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL2 && state.Layer2) { divider += 1; }
                if (prioritySets[tilesetPack.PrioritySet].MainscreenL1 && state.Layer1) { divider += 1; }
            }
            return 512 / divider;
        }

        //copy a full tile's pixels from a layer
        private int[] GetTilePixels(int[] src, int x, int y)
        {
            //returns the pixels of a single tile from the supplied array
            int iter = 0;
            for (int p = 0; p < 16 * 16; p++)
            {
                if (src[(y * this.Width_p) + x + iter] != 0)
                {
                    tile[p] = src[(y * this.Width_p) + x + iter];
                }
                iter++;
                if (iter % 16 == 0)
                {
                    y++;
                    iter = 0;
                }
            }
            return tile;
        }
        #endregion
        #region Get and Set Tile Numbers

        //identify the pixel's layer
        override public int GetPixelLayer(int x, int y)
        {
            if(prioritySet.MainscreenL1 && L1Priority1[y * this.Width_p + x] != 0) { return 0; }
            if(prioritySet.MainscreenL2 && L2Priority1[y * this.Width_p + x] != 0) { return 1; }
            if(prioritySet.MainscreenL1 && L1Priority0[y * this.Width_p + x] != 0) { return 0; }
            if(prioritySet.MainscreenL2 && L2Priority0[y * this.Width_p + x] != 0) { return 1; }
            return 0;
        }
        //get pixel data from one or more layers (for copy/pasting)
        override public int[] GetPixels(int layer, Point p, Size s)
        {
            //layer: 0 or 1 is a specifc layer
            int[] ret = new int[s.Width * s.Height];
            switch (layer)
            {
                case 0:
                    for (int y = 0, y_ = p.Y; y < s.Height; y++, y_++) //loop through a square area
                    {
                        for (int x = 0, x_ = p.X; x < s.Width; x++, x_++)
                        {
                            ret[y * s.Width + x] = L1Priority0[y_ * this.Width_p + x_];
                            if (L1Priority1[y_ * this.Width_p + x_] != 0) { ret[y * s.Width + x] = L1Priority1[y_ * this.Width_p + x_]; }
                        }
                    }
                    break;
                case 1:
                    for (int y = 0, y_ = p.Y; y < s.Height; y++, y_++) //loop through a square area
                    {
                        for (int x = 0, x_ = p.X; x < s.Width; x++, x_++)
                        {
                            ret[y * s.Width + x] = L2Priority0[y_ * this.Width_p + x_];
                            if (L2Priority1[y_ * this.Width_p + x_] != 0) { ret[y * s.Width + x] = L2Priority1[y_ * this.Width_p + x_]; }
                        }
                    }
                    break;
            }
            return ret;
        }
        //also grabs subscreen pixels
        override public int[] GetPixels(Point p, Size s)
        {
            int[] ret = new int[s.Width * s.Height];
            int blankPixel = Color.Black.ToArgb();
            for (int y = 0, y_ = p.Y; y < s.Height; y++, y_++) //loop through a square area
            {
                for (int x = 0, x_ = p.X; x < s.Width; x++, x_++)
                {
                    int memory1d_layerPixels = y_ * this.Width_p + x_;
                    int memory1d_retPixels = y * s.Width + x;
                    // The check uses the flat index, so a column past the right edge reads from
                    // the next row instead of being skipped.
                    if (memory1d_layerPixels < pixels.Length && memory1d_retPixels < ret.Length)
                    {
                        if (pixels[memory1d_layerPixels] != 0) { ret[memory1d_retPixels] = pixels[memory1d_layerPixels]; }
                        else if(state.BG) { ret[memory1d_retPixels] = blankPixel; }
                    }
                }
            }
            return ret;
        }
        //returns priority 1 pixels (to be drawn over hero)
        override public int[] GetPriority1Pixels()
        {
            int[] ret = new int[this.Width_p * this.Height_p];
            Size imgSize = new Size((Mask_width * 16), (Mask_height * 16));
            for (int y = 0; y < imgSize.Height; y++)
            {
                for (int x = 0; x < imgSize.Width; x++)
                {
                    if (L1Priority1[(y * this.Width_p + x)] != 0 || L2Priority1[(y * this.Width_p + x)] != 0)
                    {
                        ret[(y * this.Width_p + x)] = Color.Blue.ToArgb();
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Tile number under a pixel, ignoring transparency.
        /// </summary>
        override public int GetTileNum(int layer, int x, int y)
        {
            //check the tilemaps for a tile number at a certain layer and x and y in pixels
            return GetTileNum(layer, x, y, false);
        }
        /// <summary>
        /// Clamps the pixel into the map and returns the Index of the tile containing it; the width
        /// argument is not used.
        /// </summary>
        public int GetTileNum(int layer, int width, int x, int y)
        {
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            // Out-of-range pixels are clamped to the edge, e.g. x = 1030 becomes 1023, which is in
            // tile column 63.
            if (x >= Size_p.Width) { x = Size_p.Width - 1; }
            if (y >= Size_p.Height) { y = Size_p.Height - 1; }

            y /= 16;
            x /= 16;
            int placement = y * this.Width + x;
            if (layer < 3 && tilemaps_Tiles[layer] != null)
            {
                return tilemaps_Tiles[layer][placement].Index;
            }
            return 0; //nothing there (empty area)
        }
        /// <summary>
        /// With ignoretransparent set, a tile counts only when its own pixel under the point is
        /// non-zero; otherwise 0 is returned, which equals tile number 0.
        /// </summary>
        override public int GetTileNum(int layer, int x, int y, bool ignoretransparent)
        {
            //check the tilemaps for a tile number at a certain layer and x and y in pixels
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            if (x >= Size_p.Width) { x = Size_p.Width - 1; }
            if (y >= Size_p.Height) { y = Size_p.Height - 1; }

            // Position inside the 16x16 tile, taken before x and y are turned into tile
            // coordinates.
            Point pixel = new Point(x % 16, y % 16);

            y /= 16;
            x /= 16;
            int placement = y * this.Width + x;
            if (layer < 3 && tilemaps_Tiles[layer] != null)
            {
                if (!ignoretransparent) { return tilemaps_Tiles[layer][placement].Index; }
                else 
                {                    
                    // Reads the Tile's own 16x16 pixels, not the drawn buffers.
                    if (tilemaps_Tiles[layer][placement].Pixels[pixel.Y * 16 + pixel.X] != 0)
                    {
                        return tilemaps_Tiles[layer][placement].Index;
                    }
                    return 0;
                }
            }
            return 0; //nothing there (empty area)
        }

        //update the tilemaps and pixels due to change of tile number at a certain pixel space
        override public void SetTileNum(int tileNum, int layer, int x, int y)
        {
            if (x < 0) { x = 0; }
            if (y < 0) { y = 0; }
            if (x >= Size_p.Width) { x = Size_p.Width - 1; }
            if (y >= Size_p.Height) { y = Size_p.Height - 1; }

            y /= 16;
            x /= 16;
            int placement = y * this.Width + x;
            // Placement is always below 4096 after clamping, so this passes whenever the layer's
            // Tile array exists.
            if (placement < tilemaps_Tiles[layer].Length)
            {
                ChangeSingleTile(layer, placement, tileNum, x * 16, y * 16);
            }
        }
        #endregion

        //rebuild the entire thing
        override public void RedrawTilemap()
        {
            // The priority buffers start from zero for the new draw.
            Array.Clear(L1Priority0, 0, L1Priority0.Length);
            Array.Clear(L1Priority1, 0, L1Priority1.Length);
            Array.Clear(L2Priority0, 0, L2Priority0.Length);
            Array.Clear(L2Priority1, 0, L2Priority1.Length);

            //get the tilemap pack of the location
            TilemapPack tilemapPack = location.TilemapPack;
            // Map size and offsets are read again so a changed TilemapPack takes effect.
            Mask_width = tilemapPack.MapWidth;
            Mask_height = tilemapPack.MapHeight;
            offsets = new int[] { tilemapPack.L1_offset - 0xC00000, tilemapPack.L2_offset - 0xC00000 };

            //get the sections map from the ROM
            int offset = tilemapPack.L1_offset - 0xC00000;
            tilemaps_Bytes[0] = Comp.DecompressSD3_TILEMAPS(Model.ROM, offset);

            offset = tilemapPack.L2_offset - 0xC00000;
            tilemaps_Bytes[1] = Comp.DecompressSD3_TILEMAPS(Model.ROM, offset);
            // Tilemods are applied again, so toggling State.TileMods shows up after a redraw.
            if (state.TileMods) { ApplyTilemods(); }

            //create the layers from the raw tilemap bytes
            CreateLayer(0);
            CreateLayer(1);
            CreateLayer(2);

            DrawAllLayers();

            //re-blank the pixel arrays
            Array.Clear(pixels, 0, pixels.Length);
            if (subscreen != null) { Array.Clear(subscreen, 0, subscreen.Length); }

            //re-draw the subscreen
            if (prioritySets[tilesetPack.PrioritySet].SubscreenL1 && state.Layer1 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL2 && state.Layer2 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenL3 && state.Layer3 ||
                prioritySets[tilesetPack.PrioritySet].SubscreenOBJ && state.NPCs)
            {
                // A subscreen first needed here is allocated, and one left from an earlier build
                // is reused.
                if (subscreen == null) { subscreen = new int[2048 * 1024]; }
                CreateSubscreen();
            }
            CreateMainscreen();

            // Unlike the constructor, no final progress report is sent before the counter is
            // reset.
            bgw_progress = 0;
        }
        /// <summary>
        /// Writes the current tilemod's tile words into the decompressed L1 and L2 bytes. Every mod
        /// whose MemoryAddress, MemoryMin and MemoryMax match CurrentTilemod applies, and each
        /// copies its Width x Height block to (X,Y) in the map.
        /// </summary>
        public void ApplyTilemods()
        {
            TilemapPack tilemapPack = location.TilemapPack;

            // With no current tilemod the layers stay as decompressed.
            if (tilemapPack.CurrentTilemod == null) { return; } //ensure there *is* a tilemod

            // Mods are grouped by memory condition, so every mod sharing the current mod's
            // condition is applied, not just the current one.
            List<Tilemod> L1_mods = tilemapPack.L1_mods.FindAll(tilemod => (tilemod.MemoryAddress == tilemapPack.CurrentTilemod.MemoryAddress &&
                                                                           tilemod.MemoryMin == tilemapPack.CurrentTilemod.MemoryMin &&
                                                                           tilemod.MemoryMax == tilemapPack.CurrentTilemod.MemoryMax));
            List<Tilemod> L2_mods = tilemapPack.L2_mods.FindAll(tilemod => (tilemod.MemoryAddress == tilemapPack.CurrentTilemod.MemoryAddress &&
                                                                           tilemod.MemoryMin == tilemapPack.CurrentTilemod.MemoryMin &&
                                                                           tilemod.MemoryMax == tilemapPack.CurrentTilemod.MemoryMax));
            // For each mod, source word (x,y) goes to map word (X + x, Y + y), both with the
            // 64-word stride; e.g. X = 5, Y = 3, x = 1, y = 2 reads byte 258 and writes byte 5 *
            // 128 + 6 * 2 = 652.
            foreach(Tilemod tilemod in L1_mods)
            {
                //get the tilemod's tilemap from the ROM
                byte[] bytes = Comp.DecompressSD3_TILEMAPS(Model.ROM, tilemod.TilemapOffset - 0xC00000);

                //now do the changes
                int tile_y = tilemod.Y;
                for (int y = 0; y < tilemod.Height; y++)
                {
                    int tile_x = tilemod.X;
                    for (int x = 0; x < tilemod.Width; x++)
                    {
                        //get the tile location based on bytes
                        int iter = ((y * (this.Width * 2)) + (x * 2));
                        int newTile = Bits.GetShort(bytes, iter);

                        //get the tile location based on the tilemap coordinates
                        //x2 because each tile is 1 word and length is in bytes, not words 
                        iter = (tile_y * (this.Width * 2)) + (tile_x * 2);

                        //iterate the tilemap coords (for next index)
                        tile_x++;

                        Bits.SetShort(tilemaps_Bytes[0], iter, newTile);
                    }
                    //iterate the tilemap coords (for next index)
                    tile_y++;
                }
            }
            // Same copy as for L1, into layer 1's bytes.
            foreach(Tilemod tilemod in L2_mods)
            {
                //get the tilemod's tilemap from the ROM
                byte[] bytes = Comp.DecompressSD3_TILEMAPS(Model.ROM, tilemod.TilemapOffset - 0xC00000);

                //now do the changes
                int tile_y = tilemod.Y;
                for (int y = 0; y < tilemod.Height; y++)
                {
                    int tile_x = tilemod.X;
                    for (int x = 0; x < tilemod.Width; x++)
                    {
                        //get the tile location based on bytes
                        int iter = ((y * (this.Width * 2)) + (x * 2));
                        int newTile = Bits.GetShort(bytes, iter);

                        //get the tile location based on the tilemap coordinates
                        //x2 because each tile is 1 word and length is in bytes, not words 
                        iter = (tile_y * (this.Width * 2)) + (tile_x * 2);

                        //iterate the tilemap coords (for next index)
                        tile_x++;

                        Bits.SetShort(tilemaps_Bytes[1], iter, newTile);
                    }
                    //iterate the tilemap coords (for next index)
                    tile_y++;
                }
            }
        }
        public void Clear(int count) {  }
    }
}
