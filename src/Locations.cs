/*
 * Menu, close and property-panel handlers for the location editor form, which reads map data from
 * Model.ROM through fixed pointer tables and keeps it in shared Model lists. The export handlers
 * walk Model's graphics, tilemap and tileset packs, decompress each referenced block with Comp,
 * and write it to a .bin file named by its ROM pointer. The reset handlers ask for confirmation,
 * re-read one component from the ROM and swap it into the form's fields, and through Replace into
 * every location sharing it, then refresh the view. Code that loads the property controls sets the
 * Updating flag, so most of their change handlers do not write the loaded values back into
 * location, npcMap or the selected tilemod. Editor windows are built once, refreshed with Reload,
 * and hidden instead of closed. Their update callbacks return early while closingEditor is set
 * during form closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MAPJESTER
{
    public partial class Locations : NewForm
    {

        #region Menu Click Events

        #region Extract tileset data

        /// <summary>
        /// Writes every graphic set, tilemap, tileset and solidity set reachable from Model's packs
        /// into four subfolders of "&lt;ROM name&gt; - Arrays", each file named by the six-digit
        /// hex ROM pointer it came from. Nothing is written if the directory dialog returns null or
        /// the root folder cannot be created.
        /// </summary>
        private void arraysToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fullPath = GetDirectoryPath("Select directory to export arrays to...");
            if (fullPath == null)
            {
                return;
            }

            fullPath = fullPath + "\\" + Model.GetFileNameWithoutPath() + " - Arrays\\";

            if (!CreateDir(fullPath))
            {
                return;
            }

            CreateDir(fullPath + "Graphic Sets\\");

            BinaryWriter writer;
            byte[] graphics;
            int pointer;
            foreach (GraphicsPack pack in Model.GraphicsPacks)
            {
                foreach (int index in pack.Graphics_indexes)
                {
                    // Index entries equal to 0xFFFE are skipped and produce no file.
                    if (index != 0xFFFE)
                    {
                        graphics = Comp.DecompressSD3_GRAPHICS(Model.ROM, index);
                        // The low 13 bits of the index select a 3-byte entry in the table at
                        // 0xD02D0; index 0x0005 reads 0xD02D0 + 15 = 0xD02DF. That 24-bit value
                        // only names the file, while decompression is given the full index.
                        pointer = Bits.GetInt24(Model.ROM, (((index & 0x1FFF) * 3) + 0xD02D0));
                        // Because the name comes from the table pointer, packs sharing one graphic
                        // set write the same file again, and FileMode.Create truncates it each
                        // time.
                        writer = new BinaryWriter(File.Open(fullPath + "Graphic Sets\\graphicSet." + pointer.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                        writer.Write(graphics);
                        writer.Close();
                    }
                }
            }

            CreateDir(fullPath + "Tile Maps\\");

            byte[] tilemap;
            foreach (TilemapPack pack in Model.TilemapPacks)
            {
                // Pack offsets are 0xC00000 above the ROM offset Comp reads from, so the value is
                // subtracted for the read but kept in the file name: an L1_offset of 0xC51234
                // reads from 0x51234 and writes tilemap.C51234.bin.
                tilemap = Comp.DecompressSD3_TILEMAPS(Model.ROM, pack.L1_offset - 0xC00000);
                writer = new BinaryWriter(File.Open(fullPath + "Tile Maps\\tilemap." + pack.L1_offset.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                writer.Write(tilemap);
                writer.Close();

                tilemap = Comp.DecompressSD3_TILEMAPS(Model.ROM, pack.L2_offset - 0xC00000);
                writer = new BinaryWriter(File.Open(fullPath + "Tile Maps\\tilemap." + pack.L2_offset.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                writer.Write(tilemap);
                writer.Close();
            }

            CreateDir(fullPath + "Tile Sets\\");
            CreateDir(fullPath + "Solidity Sets\\");

            int tilesetL1Pointer;
            byte[] tilesetL1;
            int solidityL1Offset;
            byte[] solidityL1;

            int tilesetL2Pointer;
            byte[] tilesetL2;
            int solidityL2Offset;
            byte[] solidityL2;
            foreach (TilesetPack pack in Model.TilesetPacks)
            {
                // Tileset pointers are 3-byte entries, L1 at 0xD0000 and L2 at 0xD00D8.
                // TilesetL1 = 4 reads from 0xD000C.
                tilesetL1Pointer = Bits.GetInt24(Model.ROM, ((pack.TilesetL1 * 3) + 0xD0000));
                tilesetL1 = Comp.DecompressSD3_TILESETS(Model.ROM, tilesetL1Pointer - 0xC00000);
                tilesetL2Pointer = Bits.GetInt24(Model.ROM, ((pack.TilesetL2 * 3) + 0xD00D8));
                tilesetL2 = Comp.DecompressSD3_TILESETS(Model.ROM, tilesetL2Pointer - 0xC00000);

                // The file is named by the raw 24-bit table pointer, before the 0xC00000
                // subtraction used for the read.
                writer = new BinaryWriter(File.Open(fullPath + "Tile Sets\\tileset." + tilesetL1Pointer.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                writer.Write(tilesetL1);
                writer.Close();

                writer = new BinaryWriter(File.Open(fullPath + "Tile Sets\\tileset." + tilesetL2Pointer.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                writer.Write(tilesetL2);
                writer.Close();

                // Solidity sets use 2-byte entries, with the L1 table at 0xD01B0 and the L2 table
                // at 0xD0240, and the value read is relative to 0xC0000. A TilesetL1 of 4 reads
                // 0xD01B8, and a stored 0x1234 gives offset 0xD1234, which also names the file.
                solidityL1Offset = Bits.GetShort(Model.ROM, (((pack.TilesetL1 * 2) + 0xD01B0))) + 0xC0000;
                solidityL1 = Comp.DecompressSD3_SOLIDITY(Model.ROM, solidityL1Offset);
                solidityL2Offset = Bits.GetShort(Model.ROM, (((pack.TilesetL2 * 2) + 0xD0240))) + 0xC0000;
                solidityL2 = Comp.DecompressSD3_SOLIDITY(Model.ROM, solidityL2Offset);

                writer = new BinaryWriter(File.Open(fullPath + "Solidity Sets\\soliditySet." + solidityL1Offset.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                writer.Write(solidityL1);
                writer.Close();

                writer = new BinaryWriter(File.Open(fullPath + "Solidity Sets\\soliditySet." + solidityL2Offset.ToString("X6") + ".bin", FileMode.Create, FileAccess.ReadWrite));
                writer.Write(solidityL2);
                writer.Close();
            }
        }
        #endregion Extract tileset data

        /// <summary>
        /// Exports only the graphic sets, into "&lt;ROM name&gt; - Graphic Sets", with the same
        /// 0xFFFE filter and pointer-based file names as the arrays export. Any exception ends the
        /// export with one message, and files already written stay on disk.
        /// </summary>
        private void graphicSetsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BinaryWriter writer;
            string dir = GetDirectoryPath("Where do you want to save the graphic sets?");
            if (dir == null)
            {
                return;
            }

            dir = dir + "\\" + Model.GetFileNameWithoutPath() + " - Graphic Sets\\";

            if (!CreateDir(dir))
            {
                return;
            }

            try
            {
                byte[] graphics;
                int pointer;
                foreach (GraphicsPack pack in Model.GraphicsPacks)
                {
                    foreach (int index in pack.Graphics_indexes)
                    {
                        if (index != 0xFFFE)
                        {
                            graphics = Comp.DecompressSD3_GRAPHICS(Model.ROM, index);
                            pointer = Bits.GetInt24(Model.ROM, (((index & 0x1FFF) * 3) + 0xD02D0));
                            // The using block closes the file even if Write throws, before the
                            // catch below shows the error.
                            using (writer = new BinaryWriter(File.Open(dir + "graphicSet." + pointer.ToString("X6") + ".bin", FileMode.Create)))
                            {
                                writer.Write(graphics);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Map Jester was unable to save the graphic sets.\n\n" + ex.Message, "MAP JESTER");
            }
        }

        /// <summary>
        /// Rebuilds this location from the ROM, then reloads the whole form by calling
        /// locationNum_ValueChanged directly with null arguments.
        /// </summary>
        private void resetLocationDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("location map"))
            {
                return;
            }

            location = new Location(index);
            locationNum_ValueChanged(null, null);
        }

        private void resetTilemapPackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("tilemap pack"))
            {
                return;
            }

            // Location records are 10 bytes each from 0xB73DC. The tilemap pack pointer is at byte
            // 0, the exit pack at byte 6 and the NPC map at byte 8, so location 3 starts at
            // 0xB73DC + 30 = 0xB73FA.
            int pointer = ((index * 10) + 0xB73DC); //Get Location Tilemap Pack pointer offset
            location.TilemapPackPointer = Bits.GetShort(Model.ROM, pointer);
            // The 2-byte pointer is relative to 0xB0000. The reloaded pack is swapped into
            // Model.TilemapPacks and into every location that held the old one, and the
            // tilemapPack setter stores it in location.
            tilemapPack = ReloadTilemapPack(location.TilemapPackPointer + 0xB0000);
            // The reset handlers set fullUpdate to true before RefreshLocation, while the editor
            // callbacks further down set it to false.
            fullUpdate = true;

            // The refresh is skipped while updatingLocation is set.
            if (!updatingLocation)
            {
                RefreshLocation();
            }
        }

        private void resetTilesetPackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("tileset pack"))
            {
                return;
            }

            // Rebuilds the tileset pack from its index alone; the graphics pack and the palette
            // set are left as they are.
            tilesetPack = new TilesetPack(location.TilesetPackIndex);
            fullUpdate = true;

            if (!updatingLocation)
            {
                RefreshLocation();
            }
        }

        private void resetGraphicsPackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("graphics pack"))
            {
                return;
            }

            // Entries here are 7 bytes each from 0xD0750, and the graphics pack pointer is at byte
            // 5. Tileset pack 2 gives 0xD0750 + 14 + 5 = 0xD0763. The pointer is relative to 0xC0000.
            int pointer = ((location.TilesetPackIndex * 7) + 0xD0750 + 5); //Get Location Graphics Pack
            // The pointer is stored in tilesetPack first, so the pack and the GraphicsPack built
            // from it agree.
            tilesetPack.GraphicsPack_pointer = Bits.GetShort(Model.ROM, pointer);
            graphicsPack = new GraphicsPack(tilesetPack.GraphicsPack_pointer + 0xC0000);
            fullUpdate = true;

            if (!updatingLocation)
            {
                RefreshLocation();
            }
        }

        /// <summary>
        /// Re-reads the palette set for location.PaletteSetIndex; the paletteSet setter stores it
        /// in paletteSets at that index.
        /// </summary>
        private void resetPaletteSetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("palette set"))
            {
                return;
            }

            //Get Location Palette Set
            paletteSet = new PaletteSet(Model.ROM, location.PaletteSetIndex, 0xD0000, 0x08, 0x10, 0x20);
            fullUpdate = true;

            if (!updatingLocation)
            {
                RefreshLocation();
            }
        }

        private void resetExitPackToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("exit pack"))
            {
                return;
            }

            #region Reset Destinations
            // Destinations of this pack's exits that have ExitField set are rebuilt from the table
            // at 0xB49DC before exitPacks is given the new pack.
            foreach (Exit exit in ExitPack.Exits)
            {
                if (exit.ExitField)
                {
                    Model.Destinations[exit.Number] = new Destination(exit.Number, 0xB49DC);
                }
            }
            #endregion Reset Destinations

            // This is byte 6 of the 10-byte record; for location 3 it is 0xB73FA + 6 = 0xB7400.
            // The value read is relative to 0xB0000.
            int pointer = ((index * 10) + 0xB73DC + 6); //Get Location Exit Pack
            location.ExitPackIndex = Bits.GetShort(Model.ROM, pointer);
            pointer = (location.ExitPackIndex + 0xB0000);
            // The new pack replaces any entry cached under the same offset and is built against
            // the current tilemap and solidity set.
            exitPacks[pointer] = new ExitPack(pointer, tilemap, soliditySet);
            // InitializeExitPack reloads the exit controls, and the picture is then repainted.
            InitializeExitPack();
            picture.Invalidate();
        }

        private void resetNPCMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!VerifyReset("NPC map"))
            {
                return;
            }

            // This is byte 8 of the record, relative to 0xC0000. ReloadNPCMap swaps the fresh map
            // into Model.NPCMaps and into all locations that held the old one.
            int pointer = ((index * 10) + 0xB73DC + 8); //Get Location NPC Map
            location.NPCMapIndex = Bits.GetShort(Model.ROM, pointer);
            location.NPCMap = ReloadNPCMap(location.NPCMapIndex + 0xC0000);
            InitializeNPCMap();
            picture.Invalidate();
        }

        /// <summary>
        /// Resets every component of this location at once, using its own Yes/No box instead of
        /// VerifyReset.
        /// </summary>
        private void resetAllComponentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("You're about to undo all changes to all components. Go ahead with reset?", "MAP JESTER",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                return;
            }

            // The tileset pack is rebuilt first because the next line reads the graphics pack
            // pointer from the new pack.
            tilesetPack = new TilesetPack(location.TilesetPackIndex);
            graphicsPack = new GraphicsPack(tilesetPack.GraphicsPack_pointer + 0xC0000);

            //Get Location Palette Set
            paletteSet = new PaletteSet(Model.ROM, location.PaletteSetIndex, 0xD0000, 0x08, 0x10, 0x20);

            #region Reset Destinations
            // This loop runs before the exit pack is removed from exitPacks below, because it
            // reads ExitPack's exits.
            foreach (Exit exit in ExitPack.Exits)
            {
                if (exit.ExitField)
                {
                    Model.Destinations[exit.Number] = new Destination(exit.Number, 0xB49DC);
                }
            }
            #endregion Reset Destinations

            exitPacks.Remove(ExitPack.Offset); // read again from the ROM by InitializeExitPack
            // The new Location re-reads the record, and its pointers then locate the tilemap pack
            // and the NPC map to reload.
            location = new Location(index);
            // The return values are dropped: these calls act through Replace on Model's lists and
            // on the locations that share the old objects.
            ReloadTilemapPack(location.TilemapPackPointer + 0xB0000);
            ReloadNPCMap(location.NPCMapIndex + 0xC0000);
            tilemap = null; // drops the map's edits not yet written, so the map is read from the ROM
            locationNum_ValueChanged(null, null);
        }

        /// <summary>
        /// Reads the tilemap pack at offset afresh (see Replace).
        /// </summary>
        private static TilemapPack ReloadTilemapPack(int offset)
        {
            // Model.GetTilemapPack(offset) supplies the shared instance to replace, and the two
            // lambdas let Replace read and write each location's TilemapPack.
            return Replace(Model.TilemapPacks, Model.GetTilemapPack(offset), new TilemapPack(offset), loc => loc.TilemapPack, (loc, pack) => loc.TilemapPack = pack);
        }

        /// <summary>
        /// Reads the NPC map at offset afresh (see Replace).
        /// </summary>
        private static NPCMap ReloadNPCMap(int offset)
        {
            return Replace(Model.NPCMaps, Model.GetNPCMap(offset), new NPCMap(offset), loc => loc.NPCMap, (loc, map) => loc.NPCMap = map);
        }

        /// <summary>
        /// Puts fresh in old's place in Model's list and in every location that shares old, so a
        /// reset lasts and is saved. An old of null is in neither.
        /// </summary>
        private static T Replace<T>(List<T> list, T old, T fresh, Func<Location, T> get, Action<Location, T> set) where T : class
        {
            // When old is null nothing is replaced, and fresh is only returned to the caller.
            if (old != null)
            {
                list[list.IndexOf(old)] = fresh;
                foreach (Location loc in Model.Locations)
                {
                    // Under the class constraint, == compares references, so only locations
                    // holding that very object get fresh, not locations holding an equal copy.
                    if (get(loc) == old)
                    {
                        set(loc, fresh);
                    }
                }
            }
            return fresh;
        }

        private void hexEditor_Click(object sender, EventArgs e)
        {

            // Opens the shared hex editor at the start of this location's 10-byte record.
            Model.HexEditor.SetOffset((index * 10) + 0xB73DC);
            Model.HexEditor.Compare();
            Model.HexEditor.Show();
        }
        #endregion Menu Click Events

        #region Form Close Events

        /// <summary>
        /// Asks to save only when this form, the tilemap editor or the tileset editor reports
        /// changes. Yes assembles, No clears Model's location lists, and Cancel stops the close.
        /// </summary>
        private void Locations_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Modified || tilemapEditor.Modified || tilesetEditor.Modified)
            {
                state.Draw = false; // end mouse events
                state.Erase = false;
                state.Fill = false;
                state.Select = false;
                state.TileGrid = false;
                DialogResult answer = MessageBox.Show("Locations have not been saved.\n\nWould you like to save changes?", "MAP JESTER", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                if (answer == DialogResult.Yes)
                {
                    Assemble();
                }
                else if (answer == DialogResult.No)
                {
                    // After No, these Model lists are set to null, which drops the unsaved
                    // in-memory data held in them.
                    Model.Locations = null;
                    Model.PaletteSets = null;
                    Model.PrioritySets = null;
                    Model.TilemapPacks = null;
                    Model.TilesetPacks = null;
                    Model.GraphicsPacks = null;
                    Model.Destinations = null;
                    Model.NPCMaps = null;
                }
                else if (answer == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
            }

            closingEditor = true; //This makes it so that the editors don't attempt to update the location while closing

            // The paletteEditor and graphicEditor loaders hook editor_FormClosing, so Close on
            // them only hides them; the Dispose calls below are what release them.
            searchWindow.Close();
            if (tilesetEditor.TileEditor != null)
            {
                tilesetEditor.TileEditor.Close();
            }
            paletteEditor.Close();
            graphicEditor.Close();

            searchWindow.Dispose();
            if (tilesetEditor.TileEditor != null)
            {
                tilesetEditor.TileEditor.Dispose();
            }
            paletteEditor.Dispose();
            graphicEditor.Dispose();

            if (previewer != null)
            {
                previewer.Close();
            }

            // Settings are saved on every close that is not cancelled.
            settings.Save();
            closingEditor = false;
        }

        private void Locations_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Forces a garbage collection once the form is gone.
            GC.Collect();
        }
        #endregion Form Close Events

        #region Component Update Delegate (not an actual delegate just named that for the lack of a better name)
        /// <summary>
        /// Callback for the palette editor: it marks the form modified and redraws without a full
        /// update.
        /// </summary>
        private void PaletteUpdate()
        {
            if (closingEditor)
            {
                return;
            }

            Modified = true;
            fullUpdate = false;
            RefreshLocation();
        }

        private void GraphicUpdate()
        {
            if (closingEditor)
            {
                return;
            }

            Modified = true;
            // Index 0 and 1 assemble the tileset at 256, index 2 at 128, and any higher index at
            // 16 with the layer chosen in the tileset editor.
            if (index <= 2)
            {
                tileset.Assemble(index < 2 ? 256 : 128);
            }
            else
            {
                tileset.Assemble(16, tilesetEditor.Layer);
            }
            fullUpdate = false;
            RefreshLocation();
        }

        private void TilemapUpdate()
        {
            if (closingEditor)
            {
                return;
            }
        }

        private void TilesetUpdate()
        {
            if (closingEditor)
            {
                return;
            }

            // Calls Assemble on the current tilemap, then builds a new LocationTilemap from
            // location and the updated tileset, passing CreateNewLocation, before refreshing.
            tilemap.Assemble();
            tilemap = new LocationTilemap(location, tileset, CreateNewLocation);
            fullUpdate = false;
            RefreshLocation();
        }
        #endregion Component Update Delegate

        #region Load Editors

        /// <summary>
        /// Each loader builds its editor window once and hooks editor_FormClosing. Later calls
        /// reuse the window and Reload it with the current location's data.
        /// </summary>
        private void LoadPaletteEditor()
        {
            if (paletteEditor == null)
            {
                // PaletteUpdate is passed as the callback the palette editor calls when paletteSet
                // changes.
                paletteEditor = new PaletteEditor(PaletteUpdate, paletteSet, 0x8, 0, 8);
                paletteEditor.FormClosing += new FormClosingEventHandler(editor_FormClosing);

            }
            else
            {
                paletteEditor.Reload(PaletteUpdate, paletteSet, 0x8, 0, 8);
            }
        }

        private void LoadGraphicEditor()
        {
            if (graphicEditor == null)
            {
                // The graphic editor receives the whole tileset.Graphics array, and GraphicUpdate
                // reassembles the tileset after each change.
                graphicEditor = new GraphicEditor(new Function(GraphicUpdate), tileset.Graphics, tileset.Graphics.Length, 0, paletteSet, 0, 0x20);
                graphicEditor.FormClosing += new FormClosingEventHandler(editor_FormClosing);

            }
            else
            {
                graphicEditor.Reload(new Function(GraphicUpdate), tileset.Graphics, tileset.Graphics.Length, 0, paletteSet, 0, 0x20);
            }
        }

        private void LoadTilemapEditor()
        {
            if (tilemapEditor == null)
            {
                // Passes the palette and tileset editors currently held in their fields, so the
                // tilemap editor receives whatever those fields hold when this runs.
                tilemapEditor = new TilemapEditor(this, location, tilemap, soliditySet, tileset, overlay, paletteEditor, tilesetEditor);
                tilemapEditor.FormClosing += new FormClosingEventHandler(editor_FormClosing);
            }
            else
            {
                tilemapEditor.Reload(this, location, tilemap, soliditySet, tileset, overlay, paletteEditor, tilesetEditor);
            }
        }

        private void LoadTilesetEditor()
        {
            if (tilesetEditor == null)
            {
                tilesetEditor = new TilesetEditor(tileset, soliditySet, TilesetUpdate, paletteSet, overlay);
                tilesetEditor.FormClosing += new FormClosingEventHandler(editor_FormClosing);
            }
            else
            {
                tilesetEditor.Reload(tileset, soliditySet, TilesetUpdate, paletteSet, overlay);
            }
            // The second and third EnableLayers arguments are false for World tilesets and true
            // otherwise; the first is always true.
            tilesetEditor.EnableLayers(true, (tileset.Type != TilesetType.World), (tileset.Type != TilesetType.World));
        }

        private void LoadPreviewer()
        {
            // A hidden previewer is replaced with a new one instead of being reloaded;
            // editor_FormClosing hides the previewer rather than closing it.
            if (previewer == null || !previewer.Visible)
            {
                previewer = new Previewer((int)locationNum.Value, EType.Location);
                previewer.FormClosing += new FormClosingEventHandler(editor_FormClosing);
            }
            else
            {
                previewer.Reload((int)locationNum.Value, EType.Location);
            }
        }

        /// <summary>
        /// Closing any hooked editor window is cancelled and the window is hidden, so the instance
        /// and its state remain for the next open.
        /// </summary>
        private void editor_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            ((Form)sender).Hide();
        }
        #endregion Load Editors

        #region Properties and Editors
        private void propertiesButton_Click(object sender, EventArgs e)
        {
            // The properties tabs show only while the button is checked.
            tabControl.Visible = propertiesButton.Checked;
        }

        #region Editors

        private void openPaletteEditor_Click(object sender, EventArgs e)
        {
            paletteEditor.Visible = true;
        }

        private void openGraphicEditor_Click(object sender, EventArgs e)
        {
            graphicEditor.Visible = true;
        }

        private void openTileset_Click(object sender, EventArgs e)
        {
            tilesetEditor.Visible = openTileset.Checked;
            // Places the tileset editor against the right edge of the primary screen's working
            // area with a 5-pixel gap, level with this form. A 1920-wide area and a 300-wide
            // editor give x = 1615.
            tilesetEditor.Location = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Width - tilesetEditor.Size.Width - 5, Location.Y);
        }

        private void openTilemap_Click(object sender, EventArgs e)
        {
            tilemapEditor.Visible = openTilemap.Checked;
            // Sizes the tilemap editor to fill the width left between this form and the tileset
            // editor, less 10 pixels, and places it just right of this form: 1920 - (300 + 800 +
            // 10) = 810 wide for an 800-wide form.
            tilemapEditor.Size = new System.Drawing.Size((Screen.PrimaryScreen.WorkingArea.Width - (tilesetEditor.Width + Width + 10)), Height);
            tilemapEditor.Location = new System.Drawing.Point(Location.X + Size.Width, Location.Y);
        }

        private void openPreviewer_Click(object sender, EventArgs e)
        {
            LoadPreviewer();
            previewer.Show();
            previewer.BringToFront();
        }
        #endregion Editors

        #region NPC Map Properties

        /// <summary>
        /// Goes through location, so it always refers to the current location's NPC map, including
        /// after a reset replaces it.
        /// </summary>
        private NPCMap npcMap
        {
            get { return location.NPCMap; }
            set { location.NPCMap = value; }
        }

        /// <summary>
        /// These public wrappers expose the NPC list and coordinate controls to other classes.
        /// </summary>
        public System.Windows.Forms.ListBox NpcListBox
        {
            get { return npcListBox; }
            set { npcListBox = value; }
        }

        public System.Windows.Forms.NumericUpDown NpcX0
        {
            get { return npcX0; }
            set { npcX0 = value; }
        }

        public System.Windows.Forms.NumericUpDown NpcY0
        {
            get { return npcY0; }
            set { npcY0 = value; }
        }

        public System.Windows.Forms.NumericUpDown NpcX1
        {
            get { return npcX1; }
            set { npcX1 = value; }
        }

        public System.Windows.Forms.NumericUpDown NpcY1
        {
            get { return npcY1; }
            set { npcY1 = value; }
        }

        public System.Windows.Forms.NumericUpDown NpcX2
        {
            get { return npcX2; }
            set { npcX2 = value; }
        }

        public System.Windows.Forms.NumericUpDown NpcY2
        {
            get { return npcY2; }
            set { npcY2 = value; }
        }

        /// <summary>
        /// Updating is held for the whole load so that the handlers it triggers return early. For
        /// the same reason, selecting index 0 does not refresh the view, so RefreshNPCMap is called
        /// directly.
        /// </summary>
        private void InitializeNPCMap()
        {
            Updating = true;

            npcMapNum.Value = location.NPCMapIndex;

            #region NPC List
            npcListBox.Items.Clear();
            for (int i = 0; i < npcMap.Npcs.Count; i++)
            {
                npcListBox.Items.Add("NPC #" + i);
            }

            if (npcMap.Npcs.Count > 0)
            {
                npcListBox.SelectedIndex = 0;
                RefreshNPCMap();
            }
            else
            {
                // With no NPCs the list stays empty and the three property groups are disabled.
                groupBoxNPCMemory.Enabled = false;
                groupBoxNPCProp.Enabled = false;
                groupBoxNPCCoord.Enabled = false;
            }
            #endregion NPC List

            Updating = false;
        }

        private void RefreshNPCMap()
        {
            Updating = true;

            groupBoxNPCMemory.Enabled = true;
            groupBoxNPCProp.Enabled = true;
            groupBoxNPCCoord.Enabled = true;

            // The current and selected NPC are both set before the reads below, which take no NPC
            // index of their own.
            npcMap.CurrentNPC = npcListBox.SelectedIndex;
            npcMap.SelectedNPC = npcListBox.SelectedIndex;

            npcMemoryAddress.Value = npcMap.MemoryAddress;
            npcMemoryMin.Value = npcMap.MemoryMin;
            npcMemoryMax.Value = npcMap.MemoryMax;
            npcNPCPack.Value = npcMap.NPCPack;
            npcScript.Value = npcMap.Script;
            npcEventsOn.Checked = npcMap.EventsOn;

            npcMonster.Checked = npcMap.Monster;
            // A single control, npcTypeByte, shows Level for monsters and Sprite otherwise, and
            // the label is changed to match.
            if (npcMap.Monster)
            {
                labelNpcType.Text = "Levels";
                npcTypeByte.Value = npcMap.Level;
            }
            else
            {
                labelNpcType.Text = "Sprite";
                npcTypeByte.Value = npcMap.Sprite;
            }

            // Each slot's panel is enabled only when that slot is active.
            panelActive0.Enabled = npcActive0.Checked = npcMap.Active[0];
            panelActive1.Enabled = npcActive1.Checked = npcMap.Active[1];
            panelActive2.Enabled = npcActive2.Checked = npcMap.Active[2];

            npcX0.Value = npcMap.X[0];
            npcX1.Value = npcMap.X[1];
            npcX2.Value = npcMap.X[2];
            npcY0.Value = npcMap.Y[0];
            npcY1.Value = npcMap.Y[1];
            npcY2.Value = npcMap.Y[2];
            npcF0.SelectedIndex = npcMap.F[0];
            npcF1.SelectedIndex = npcMap.F[1];
            npcF2.SelectedIndex = npcMap.F[2];
            npcPal0.Value = npcMap.Palette[0];
            npcPal1.Value = npcMap.Palette[1];
            npcPal2.Value = npcMap.Palette[2];

            Updating = false;
        }

        private void npcMapNum_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            // Only the index changes here; the NPC map object held by location is not reloaded.
            location.NPCMapIndex = (int)npcMapNum.Value;
            picture.Invalidate();
        }

        private void npcListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }
            RefreshNPCMap();
            picture.Invalidate();
        }

        private void npcMemoryAddress_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.MemoryAddress = (int)npcMemoryAddress.Value;
        }

        private void npcMemoryMin_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.MemoryMin = (byte)npcMemoryMin.Value;
        }

        private void npcMemoryMax_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.MemoryMax = (byte)npcMemoryMax.Value;
        }

        private void npcNPCPack_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.NPCPack = (byte)npcNPCPack.Value;
        }

        private void npcScript_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.Script = (ushort)npcScript.Value;
        }

        private void npcEventsOn_CheckedChanged(object sender, EventArgs e)
        {
            // The colour is set before the Updating check so that it also follows loaded values.
            npcEventsOn.ForeColor = (npcEventsOn.Checked) ? Color.Black : Color.Gray;

            if (Updating)
            {
                return;
            }

            npcMap.EventsOn = npcEventsOn.Checked;
        }

        private void npcTypeByte_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            // Writes to Level or Sprite according to the Monster flag, matching what RefreshNPCMap
            // placed in the shared control.
            if (npcMap.Monster)
            {
                npcMap.Level = (byte)npcTypeByte.Value;
            }
            else
            {
                npcMap.Sprite = (byte)npcTypeByte.Value;
            }
        }

        private void npcMonster_CheckedChanged(object sender, EventArgs e)
        {
            npcMonster.ForeColor = (npcMonster.Checked) ? Color.Black : Color.Gray;

            if (Updating)
            {
                return;
            }

            npcMap.Monster = npcMonster.Checked;

            // Updating is held while npcTypeByte switches to the other field's value, so its
            // handler returns early.
            Updating = true;

            if (npcMap.Monster)
            {
                labelNpcType.Text = "Levels";
                npcTypeByte.Value = npcMap.Level;
            }
            else
            {
                labelNpcType.Text = "Sprite";
                npcTypeByte.Value = npcMap.Sprite;
            }

            Updating = false;
            picture.Invalidate();
        }

        /// <summary>
        /// The coordinate handlers have no Updating check, so they also run while RefreshNPCMap
        /// loads values; they store the loaded value back and repaint.
        /// </summary>
        private void npcX0_ValueChanged(object sender, EventArgs e)
        {
            npcMap.X[0] = (byte)npcX0.Value;
            picture.Invalidate();
        }

        private void npcY0_ValueChanged(object sender, EventArgs e)
        {
            npcMap.Y[0] = (byte)npcY0.Value;
            picture.Invalidate();
        }

        private void npcF0_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.F[0] = (byte)npcF0.SelectedIndex;
        }

        private void npcPal0_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.Palette[0] = (byte)npcPal0.Value;
        }

        private void npcActive0_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment stores the checkbox state in Active[0] and enables that
            // slot's panel with the same value.
            panelActive0.Enabled = npcMap.Active[0] = npcActive0.Checked;
            picture.Invalidate();
        }

        private void npcX1_ValueChanged(object sender, EventArgs e)
        {
            npcMap.X[1] = (byte)npcX1.Value;
            picture.Invalidate();
        }

        private void npcY1_ValueChanged(object sender, EventArgs e)
        {
            npcMap.Y[1] = (byte)npcY1.Value;
            picture.Invalidate();
        }

        private void npcF1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.F[1] = (byte)npcF1.SelectedIndex;
        }

        private void npcPal1_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.Palette[1] = (byte)npcPal1.Value;
        }

        private void npcActive1_CheckedChanged(object sender, EventArgs e)
        {
            panelActive1.Enabled = npcMap.Active[1] = npcActive1.Checked;
            picture.Invalidate();
        }

        private void npcX2_ValueChanged(object sender, EventArgs e)
        {
            npcMap.X[2] = (byte)npcX2.Value;
            picture.Invalidate();
        }

        private void npcY2_ValueChanged(object sender, EventArgs e)
        {
            npcMap.Y[2] = (byte)npcY2.Value;
            picture.Invalidate();
        }

        private void npcF2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.F[2] = (byte)npcF2.SelectedIndex;
        }

        private void npcPal2_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            npcMap.Palette[2] = (byte)npcPal2.Value;
        }

        private void npcActive2_CheckedChanged(object sender, EventArgs e)
        {
            panelActive2.Enabled = npcMap.Active[2] = npcActive2.Checked;
            picture.Invalidate();
        }
        #endregion NPC Map Properties

        #region Tilemap Properties

        public LocationTilemap Tilemap
        {
            get { return tilemap; }
        }

        /// <summary>
        /// Indexed by location.PaletteSetIndex on every access, so changing that index changes
        /// which set this property reads and writes.
        /// </summary>
        private PaletteSet paletteSet
        {
            get { return paletteSets[location.PaletteSetIndex]; }
            set { paletteSets[location.PaletteSetIndex] = value; }
        }

        private TilemapPack tilemapPack
        {
            get { return location.TilemapPack; }
            set { location.TilemapPack = value; }
        }

        /// <summary>
        /// An L1 selection takes precedence over L2. With neither selected, the getter returns null
        /// and the setter does nothing.
        /// </summary>
        private Tilemod tilemod
        {
            get
            {
                if (tilemodL1ListBox.SelectedIndex >= 0)
                {
                    return tilemapPack.L1_mods[tilemodL1ListBox.SelectedIndex];
                }
                else if (tilemodL2ListBox.SelectedIndex >= 0)
                {
                    return tilemapPack.L2_mods[tilemodL2ListBox.SelectedIndex];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (tilemodL1ListBox.SelectedIndex >= 0)
                {
                    tilemapPack.L1_mods[tilemodL1ListBox.SelectedIndex] = value;
                }
                else if (tilemodL2ListBox.SelectedIndex >= 0)
                {
                    tilemapPack.L2_mods[tilemodL2ListBox.SelectedIndex] = value;
                }
            }
        }

        private void InitializeTilemapProperties()
        {
            Updating = true;

            #region Load everything

            tilemapPackPTR.Value = location.TilemapPackPointer;
            disableL1.Checked = location.DisableL1;
            tilemapL1Offset.Value = tilemapPack.L1_offset;
            tilemapL2Offset.Value = tilemapPack.L2_offset;
            tilemapWidth.Value = tilemapPack.MapWidth;
            tilemapHeight.Value = tilemapPack.MapHeight;

            // The old selection is read before Items.Clear resets it and is restored only if it is
            // still in range; otherwise the first mod is selected, and an empty list leaves none.
            // If index 5 was selected and only 3 mods remain, index 0 is chosen.
            int l1SelectedIndex = tilemodL1ListBox.SelectedIndex;
            tilemodL1ListBox.Items.Clear();
            for (int i = 0; i < tilemapPack.L1_mods.Count; i++)
            {
                tilemodL1ListBox.Items.Add("L1 MOD #" + i);
            }
            if (l1SelectedIndex >= 0 && l1SelectedIndex < tilemodL1ListBox.Items.Count)
            {
                tilemodL1ListBox.SelectedIndex = l1SelectedIndex;
            }
            else if (tilemodL1ListBox.Items.Count > 0)
            {
                tilemodL1ListBox.SelectedIndex = 0;
            }

            int l2SelectedIndex = tilemodL2ListBox.SelectedIndex;
            tilemodL2ListBox.Items.Clear();
            for (int i = 0; i < tilemapPack.L2_mods.Count; i++)
            {
                tilemodL2ListBox.Items.Add("L2 MOD #" + i);
            }

            // An L2 selection is restored only when L1 has none, since the tilemod getter would
            // prefer L1 anyway.
            if (tilemodL1ListBox.SelectedIndex == -1)
            {
                if (l2SelectedIndex >= 0 && l2SelectedIndex < tilemodL2ListBox.Items.Count)
                {
                    tilemodL2ListBox.SelectedIndex = l2SelectedIndex;
                }
                else if (tilemodL2ListBox.Items.Count > 0)
                {
                    tilemodL2ListBox.SelectedIndex = 0;
                }
            }

            RefreshTilemodProperties();

            mapPaletteSetNum.Value = location.PaletteSetIndex;
            spriteColorSwitch.Value = location.SpriteColorSwitch;

            // List positions stop matching bit numbers after 3: item 4 is B5b5, item 5 is B5b6 and
            // item 6 is UseWindDrum.
            byte5Bits.SetItemChecked(0, location.B5b0);
            byte5Bits.SetItemChecked(1, location.B5b1);
            byte5Bits.SetItemChecked(2, location.B5b2);
            byte5Bits.SetItemChecked(3, location.B5b3);
            byte5Bits.SetItemChecked(4, location.B5b5);
            byte5Bits.SetItemChecked(5, location.B5b6);
            byte5Bits.SetItemChecked(6, location.UseWindDrum);

            #endregion Load everything

            Updating = false;
        }

        private void RefreshTilemodProperties()
        {
            // CurrentTilemod becomes null when no mod is selected, and the picture is repainted in
            // both branches.
            tilemapPack.CurrentTilemod = tilemod;
            if (tilemod != null)
            {
                Updating = true;
                groupBoxTilemodMemory.Enabled = true;
                groupBoxTilemodDimen.Enabled = true;
                tilemodOffset.Enabled = true;
                tilemodOffset.Value = tilemod.TilemapOffset;
                tilemodAddress.Value = tilemod.MemoryAddress;
                tilemodMinimum.Value = tilemod.MemoryMin;
                tilemodMaximum.Value = tilemod.MemoryMax;
                tilemodX.Value = tilemod.X;
                tilemodY.Value = tilemod.Y;
                tilemodW.Value = tilemod.Width;
                tilemodH.Value = tilemod.Height;
                Updating = false;
            }
            else
            {
                groupBoxTilemodMemory.Enabled = false;
                groupBoxTilemodDimen.Enabled = false;
                tilemodOffset.Enabled = false;
            }

            picture.Invalidate();
        }

        #region Tilemap Properties Update Events
        private void tilemapPackPTR_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            // The old pointer is kept so the control can be set back if assigning the pointer or
            // refreshing the location throws.
            int oldPTR = location.TilemapPackPointer;
            try
            {
                location.TilemapPackPointer = (int)tilemapPackPTR.Value;
                if (!updatingLocation)
                {
                    fullUpdate = true;
                    RefreshLocation();
                }
            }
            catch
            {
                MessageBox.Show("Couldn't change tilemap pack pointer. Reverting back to original value.");
                CreateNewLocation_ResetControls();
                tilemapPackPTR.Value = oldPTR;
            }

        }

        private void disableL1_CheckedChanged(object sender, EventArgs e)
        {
            // The colour is set before the Updating check so that it also follows loaded values.
            disableL1.ForeColor = (disableL1.Checked) ? Color.Black : Color.Gray;

            if (Updating)
            {
                return;
            }

            location.DisableL1 = disableL1.Checked;
            if (!updatingLocation)
            {
                fullUpdate = true;
                RefreshLocation();
            }
        }

        private void tilemapL1Offset_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            // This uses the same revert pattern as the pack pointer: after an exception the old L1
            // offset is put back into the control.
            int oldValue = tilemapPack.L1_offset;

            try
            {
                tilemapPack.L1_offset = (int)tilemapL1Offset.Value;
                if (!updatingLocation)
                {
                    fullUpdate = true;
                    RefreshLocation();
                }
            }
            catch
            {
                MessageBox.Show("Couldn't change tilemap L1 offset. Reverting back to original value.");
                CreateNewLocation_ResetControls();
                tilemapL1Offset.Value = oldValue;
            }
        }

        private void tilemapL2Offset_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
            {
                return;
            }

            // After an exception the old L2 offset is put back into the control, as for L1.
            int oldValue = tilemapPack.L2_offset;

            try
            {
                tilemapPack.L2_offset = (int)tilemapL2Offset.Value;
                if (!updatingLocation)
                {
                    fullUpdate = true;
                    RefreshLocation();
                }
            }
            catch
            {
                MessageBox.Show("Couldn't change tilemap L2 offset. Reverting back to original value.");
                CreateNewLocation_ResetControls();
                tilemapL2Offset.Value = oldValue;
            }
        }
        #endregion Tilemap Properties Update Events

        #endregion Tilemap Properties

        #endregion Properties and Editors
    }
}
