/*
 * Builds the Locations editor window in code and keeps its view of one location in step with the
 * shared Model collections. Choosing a number, a name or a search result all lead to
 * locationNum_ValueChanged, which sets index and calls RefreshLocation. RefreshLocation rebuilds
 * the tileset and solidity set only when fullUpdate is set, then builds the tilemap, the editors
 * and the tab values. The flags Updating and updatingLocation stop handlers from writing back
 * while controls are being filled. MarkModified, which the builders hook to each value control,
 * flags real edits, and Assemble writes everything loaded back into the ROM.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// The Locations form itself: its controls, fields, loading and saving. The handlers of the
	/// menus, toolbar and tabs are in Locations.cs and Locations.Designer.cs.
	/// </summary>
	public partial class Locations
	{
		#region Fields

		private int index; // the location number
		/// <summary>
		/// Set to true by a new location number or palette set; RedrawLocation sets it to false so
		/// that only the tilemap is rebuilt over the existing tileset.
		/// </summary>
		private bool fullUpdate; // RefreshLocation rebuilds the tileset and solidity set too
		/// <summary>
		/// MarkModified, RedrawLocation and the tab handlers check it, so values that
		/// RefreshLocation writes into controls neither count as edits nor start a nested rebuild.
		/// CreateNewLocation_ResetControls clears it.
		/// </summary>
		private bool updatingLocation; // set while RefreshLocation runs
		private bool closingEditor;
		/// <summary>
		/// Replaced by RefreshLocation; Assemble writes the current tilemap and tileset together.
		/// </summary>
		private LocationTilemap tilemap;
		private Tileset tileset;
		private SoliditySet soliditySet;
		/// <summary>
		/// state.TileMods decides whether a tilemod change rebuilds the map or only repaints it.
		/// </summary>
		private State state = State.Instance;
		private TilemapEditor tilemapEditor;
		private TilesetEditor tilesetEditor;
		private PaletteEditor paletteEditor;
		private GraphicEditor graphicEditor;
		private Previewer previewer;
		private Overlay overlay;
		private Properties.Settings settings = Properties.Settings.Default;
		private string fullPath;
		private ExitPack exitPack; // the exit pack shown
		// Each exit pack read, by its offset, kept from the first visit so its edits outlive a move
		// away. The locations that use one pack share its one object.
		private Dictionary<int, ExitPack> exitPacks = new Dictionary<int, ExitPack>();
		// The palette sets shown, the ones the palette editor may have changed. Only these are
		// written back: the low sets share their bytes with the tables at 0xD0000.
		private HashSet<int> shownPaletteSets = new HashSet<int>();

		#endregion

		#region Properties

		/// <summary>
		/// These resolve through the location number and Model's collections, so a reset that
		/// replaces one is seen by the tileset and tilemap built from them.
		/// </summary>
		private Location location
		{
			// index only takes the values 0 to 0x459 that locationNum allows.
			get { return Model.Locations[index]; }
			set { Model.Locations[index] = value; }
		}

		public ExitPack ExitPack
		{
			get { return exitPack; }
			set { exitPack = value; }
		}

		private TilesetPack tilesetPack
		{
			// Follows the current location's TilesetPackIndex, so a changed index is seen at the
			// next read.
			get { return Model.TilesetPacks[location.TilesetPackIndex]; }
			set { Model.TilesetPacks[location.TilesetPackIndex] = value; }
		}

		/// <summary>
		/// Replaces the graphics pack that the tileset pack's pointer leads to.
		/// </summary>
		private GraphicsPack graphicsPack
		{
			get { return tilesetPack.GraphicsPack; }
			set { Model.GraphicsPacks[Model.GraphicsPacks.IndexOf(tilesetPack.GraphicsPack)] = value; }
		}

		private PaletteSet[] paletteSets
		{
			get { return Model.PaletteSets; }
		}

		#endregion

		public Locations()
		{
			// Must run first: the handler below reads locationNum and locationName, and
			// RefreshLocation reports through the worker built there.
			InitializeComponent();
			overlay = new Overlay();
			// No ValueChanged has fired for the starting value of 0, so location 0 is loaded by
			// calling the handler directly.
			locationNum_ValueChanged(null, null);
		}

		#region Methods

		private void locationNum_ValueChanged(object sender, EventArgs e)
		{
			index = (int)locationNum.Value;
			// This raises locationName_SelectedIndexChanged, which writes the same number back
			// into locationNum. An unchanged Value raises no second ValueChanged, so the two
			// handlers don't loop.
			locationName.SelectedIndex = index;
			fullUpdate = true;
			RefreshLocation();
		}

		private void locationName_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, and that case is skipped so
			// locationNum is never set out of range.
			if (locationName.SelectedIndex >= 0)
			{
				locationNum.Value = locationName.SelectedIndex;
			}
		}

		/// <summary>
		/// Lists the location names that contain the search text.
		/// </summary>
		private void searchBox_TextChanged(object sender, EventArgs e)
		{
			searchResults.BeginUpdate();
			searchResults.Items.Clear();
			for (int i = 0; i < Lists.LocationNames.Length; i++)
			{
				// The match ignores case. Empty text matches every name, but the window then stays
				// hidden. The numbered entry from locationName is added rather than the bare name,
				// so the selection handler can find its position there.
				if (Lists.LocationNames[i].IndexOf(searchBox.Text, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					searchResults.Items.Add(locationName.Items[i]);
				}
			}
			searchResults.EndUpdate();
			// Puts the results window just under toolStrip2, in screen coordinates.
			searchWindow.Location = PointToScreen(new Point(0, toolStrip2.Bottom));
			searchWindow.Visible = searchBox.Text != "";
			// Showing the TopMost window can take focus; Activate and Focus give it back so typing
			// continues in the search box.
			Activate();
			searchBox.Focus();
		}

		private void searchResults_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (searchResults.SelectedIndex >= 0)
			{
				searchWindow.Hide();
				// The entry's position in locationName is the location number, so setting
				// locationNum runs the full load.
				locationNum.Value = locationName.Items.IndexOf(searchResults.SelectedItem);
			}
		}

		/// <summary>
		/// Builds the location's tileset (with fullUpdate), tilemap, editors and tabs.
		/// </summary>
		private void RefreshLocation()
		{
			// Set before anything else so that control changes made while loading count neither as
			// edits nor as reasons for another refresh.
			updatingLocation = true;
			CreateNewLocation.ReportProgress(0, "LOADING LOCATION");
			if (fullUpdate)
			{
				// Recording the set here is what lets Assemble write it back later; the HashSet
				// keeps a set that is visited twice only once.
				shownPaletteSets.Add(location.PaletteSetIndex);
				tileset = new Tileset(location, paletteSet);
				soliditySet = new SoliditySet(location.TilesetPackIndex);
			}
			else
			{
				// The existing tileset object is kept, so edits already made to it stay.
				tileset.RedrawTilesets();
			}
			// The old map's edits are assembled first, since the new map is read from the ROM.
			tilemap?.Assemble();
			tilemap = new LocationTilemap(location, tileset, CreateNewLocation);

			// The editors are loaded only after the tileset and tilemap exist, and picture can
			// only be taken after LoadTilemapEditor has run.
			LoadPaletteEditor();
			LoadGraphicEditor();
			LoadTilesetEditor();
			LoadTilemapEditor();
			// picture is replaced on each refresh, so tilemod_ValueChanged repaints the current
			// editor's picture.
			picture = tilemapEditor.Picture;

			InitializeTilemapProperties();
			InitializeNPCMap();
			InitializeExitPack();
			// Ends the load by clearing the progress display and both update flags.
			CreateNewLocation_ResetControls();
		}

		/// <summary>
		/// A change that alters the map rebuilds it from the current tileset.
		/// </summary>
		private void RedrawLocation()
		{
			// Skipped while a refresh runs, so controls set during loading can't start a nested
			// rebuild.
			if (!updatingLocation)
			{
				fullUpdate = false;
				RefreshLocation();
			}
		}

		private void CreateNewLocation_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Math.Min stops a percentage above the bar's Maximum from throwing.
			progressBar.Value = Math.Min(e.ProgressPercentage, progressBar.Maximum);
			progressLabel.Text = e.UserState as string;
			// Repaints at once, because the UI thread stays busy with the load and would not
			// otherwise paint until it ends.
			statusStrip.Refresh();
		}

		/// <summary>
		/// Puts the form back after a location build, also one that failed part way.
		/// </summary>
		private void CreateNewLocation_ResetControls()
		{
			progressBar.Value = 0;
			progressLabel.Text = "";
			updatingLocation = false;
			// Updating is cleared too, so a build that stopped part way does not block later
			// edits.
			Updating = false;
		}

		/// <summary>
		/// Writes every loaded location, its packs, maps and destinations, the palette sets shown and
		/// the edited tilemap and tileset into the ROM.
		/// </summary>
		private void Assemble()
		{
			// Every location in Model is written, not only the one shown, because edits to other
			// locations stay in their objects.
			foreach (Location loc in Model.Locations)
			{
				loc.Assemble();
				// A location may have no tilemap pack object; the null check skips it.
				loc.TilemapPack?.Assemble();
				loc.NPCMap.Assemble();
			}
			// A shared pack sits in the dictionary once, so it is written once however many
			// locations use it.
			foreach (ExitPack exitPack in exitPacks.Values)
			{
				exitPack.Assemble();
			}
			foreach (Destination destination in Model.Destinations)
			{
				destination.Assemble();
			}
			foreach (int set in shownPaletteSets)
			{
				paletteSets[set].Assemble();
			}
			// tilemap and tileset exist by now, since the constructor's first load built them.
			tilemap.Assemble();
			tileset.Assemble(16);
			// Cleared only after every write has run.
			Modified = false;
		}

		/// <summary>
		/// Every value control also runs this: a change made by the user marks the form modified.
		/// </summary>
		private void MarkModified(object sender, EventArgs e)
		{
			// Updating covers handlers that fill controls, and updatingLocation covers a whole
			// RefreshLocation.
			if (!Updating && !updatingLocation)
			{
				Modified = true;
			}
		}

		#endregion

		#region Tab values without handlers in Locations.cs

		private void exitPackNum_ValueChanged(object sender, EventArgs e)
		{
			if (Updating)
			{
				return;
			}

			// Only the index is stored here; Number's MarkModified hook flags the change.
			location.ExitPackIndex = (int)exitPackNum.Value;
		}

		private void tilemapSize_ValueChanged(object sender, EventArgs e)
		{
			if (Updating)
			{
				return;
			}

			// Width and height share this handler, so a change to either writes both and then
			// rebuilds the map over the current tileset.
			tilemapPack.MapWidth = (int)tilemapWidth.Value;
			tilemapPack.MapHeight = (int)tilemapHeight.Value;
			RedrawLocation();
		}

		private void mapPaletteSetNum_ValueChanged(object sender, EventArgs e)
		{
			if (Updating || updatingLocation)
			{
				return;
			}

			location.PaletteSetIndex = (int)mapPaletteSetNum.Value;
			// fullUpdate makes RefreshLocation build a new tileset with the new palette set and
			// add that set to shownPaletteSets.
			fullUpdate = true;
			RefreshLocation();
		}

		private void spriteColorSwitch_ValueChanged(object sender, EventArgs e)
		{
			if (Updating || updatingLocation)
			{
				return;
			}

			location.SpriteColorSwitch = (byte)spriteColorSwitch.Value;
		}

		/// <summary>
		/// The items are B5b0-B5b3, B5b5, B5b6 and UseWindDrum, as InitializeTilemapProperties
		/// sets them.
		/// </summary>
		private void byte5Bits_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (Updating || updatingLocation)
			{
				return;
			}

			// ItemCheck fires before the check state changes, so the new state comes from
			// e.NewValue rather than from the list.
			bool value = e.NewValue == CheckState.Checked;
			// Item 4 is bit 5 and item 5 is bit 6, since bit 4 has no item; any other index
			// changes nothing.
			switch (e.Index)
			{
				case 0: location.B5b0 = value; break;
				case 1: location.B5b1 = value; break;
				case 2: location.B5b2 = value; break;
				case 3: location.B5b3 = value; break;
				case 4: location.B5b5 = value; break;
				case 5: location.B5b6 = value; break;
				case 6: location.UseWindDrum = value; break;
			}
			// No builder hooks the CheckedListBox to MarkModified, so this handler calls it
			// itself.
			MarkModified(sender, e);
		}

		/// <summary>
		/// A selection in one list clears the other, since an L1 selection hides an L2 one.
		/// </summary>
		private void tilemodListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (Updating)
			{
				return;
			}

			// Updating is held while the other list is cleared, so that list's
			// SelectedIndexChanged returns at once instead of clearing this list in turn.
			Updating = true;
			if (((ListBox)sender).SelectedIndex >= 0)
			{
				(sender == tilemodL1ListBox ? tilemodL2ListBox : tilemodL1ListBox).SelectedIndex = -1;
			}
			Updating = false;
			RefreshTilemodProperties();
			// A new selection needs a rebuild only when tile mods are drawn on the map.
			if (state.TileMods)
			{
				RedrawLocation();
			}
		}

		private void tilemod_ValueChanged(object sender, EventArgs e)
		{
			if (Updating)
			{
				return;
			}

			// Every value is read back on each change, so one handler serves all eight controls.
			tilemod.TilemapOffset = (int)tilemodOffset.Value;
			tilemod.MemoryAddress = (int)tilemodAddress.Value;
			tilemod.MemoryMin = (int)tilemodMinimum.Value;
			tilemod.MemoryMax = (int)tilemodMaximum.Value;
			tilemod.X = (int)tilemodX.Value;
			tilemod.Y = (int)tilemodY.Value;
			tilemod.Width = (int)tilemodW.Value;
			tilemod.Height = (int)tilemodH.Value;
			if (state.TileMods)
			{
				RedrawLocation();
			}
			else
			{
				// With tile mods off, the map is not rebuilt; only the picture is repainted.
				picture.Invalidate();
			}
		}

		#endregion

		#region Controls

		private IContainer components = null;
		private MenuStrip menuStrip;
		private ToolStripMenuItem exportToolStripMenuItem, arraysToolStripMenuItem, graphicSetsToolStripMenuItem;
		private ToolStripMenuItem resetToolStripMenuItem, resetLocationDataToolStripMenuItem, resetTilemapPackToolStripMenuItem, resetTilesetPackToolStripMenuItem,
			resetGraphicsPackToolStripMenuItem, resetPaletteSetToolStripMenuItem, resetExitPackToolStripMenuItem, resetNPCMapToolStripMenuItem, resetAllComponentsToolStripMenuItem;
		private ToolStrip toolStrip1, toolStrip2;
		private NumericUpDown locationNum;
		private ToolStripComboBox locationName;
		private TextBox searchBox;
		private ToolStripButton propertiesButton, openTilemap, openTileset, openPaletteEditor, openGraphicEditor, openPreviewer, hexEditor;
		private Form searchWindow;
		private ListBox searchResults;
		private StatusStrip statusStrip;
		private ToolStripStatusLabel progressLabel;
		private ToolStripProgressBar progressBar;
		private BackgroundWorker CreateNewLocation;
		private TabControl tabControl;
		private TabPage tabPageTilemap, tabPageNPCs, tabPageExits;
		private PictureBox picture;

		private NumericUpDown tilemapPackPTR, tilemapL1Offset, tilemapL2Offset, tilemapWidth, tilemapHeight, mapPaletteSetNum, spriteColorSwitch;
		private CheckBox disableL1;
		private CheckedListBox byte5Bits;
		private ListBox tilemodL1ListBox, tilemodL2ListBox;
		private NumericUpDown tilemodOffset, tilemodAddress, tilemodMinimum, tilemodMaximum, tilemodX, tilemodY, tilemodW, tilemodH;
		private GroupBox groupBoxTilemodMemory, groupBoxTilemodDimen;

		private NumericUpDown npcMapNum, npcMemoryAddress, npcMemoryMin, npcMemoryMax, npcNPCPack, npcScript, npcTypeByte;
		private NumericUpDown npcX0, npcY0, npcPal0, npcX1, npcY1, npcPal1, npcX2, npcY2, npcPal2;
		private ListBox npcListBox;
		private CheckBox npcEventsOn, npcMonster, npcActive0, npcActive1, npcActive2;
		private ComboBox npcF0, npcF1, npcF2;
		private Panel panelActive0, panelActive1, panelActive2;
		private GroupBox groupBoxNPCMemory, groupBoxNPCProp, groupBoxNPCCoord;
		private Label labelNpcType;

		private NumericUpDown exitPackNum, exitsEnterEvent, exitsUpperBits, exitsDestIndex, exitFunction, exitsDestX, exitsDestY;
		private ListBox exitsListBox;
		private CheckBox exitExitField, exitD15;
		private ComboBox exitsDestination, exitsDestF;
		private GroupBox groupBoxExitProp, groupBoxDest;
		private Label labelDest;

		/// <summary>
		/// The index order is the facing value in the combos: Up 0, Right 1, Down 2, Left 3.
		/// </summary>
		private static readonly string[] facings = { "Up", "Right", "Down", "Left" };

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The editors and the previewer are not added to components, so each one is
				// disposed separately.
				components?.Dispose();
				tilemapEditor?.Dispose();
				tilesetEditor?.Dispose();
				previewer?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds each control in code with the builders below. The names list has 0x45A entries to
		/// match locationNum's range of 0 to 0x459, and the same list fills the exit destination
		/// combo, so a destination's position there is a location number. The menu strip is added
		/// last so that it docks at the very top, with the toolstrips, the status strip and the
		/// filling tab control laid out around it.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			// One name for each location number; the last few have none.
			string[] names = Lists.Numerize(Lists.Resize(Lists.LocationNames, 0x45A));
			SuspendLayout();

			// menuStrip
			arraysToolStripMenuItem = new ToolStripMenuItem("Arrays...", null, arraysToolStripMenuItem_Click);
			graphicSetsToolStripMenuItem = new ToolStripMenuItem("Graphic Sets...", null, graphicSetsToolStripMenuItem_Click);
			exportToolStripMenuItem = new ToolStripMenuItem("&Export", null, arraysToolStripMenuItem, graphicSetsToolStripMenuItem);
			resetLocationDataToolStripMenuItem = new ToolStripMenuItem("Reset location data", null, resetLocationDataToolStripMenuItem_Click);
			resetTilemapPackToolStripMenuItem = new ToolStripMenuItem("Reset tilemap pack", null, resetTilemapPackToolStripMenuItem_Click);
			resetTilesetPackToolStripMenuItem = new ToolStripMenuItem("Reset tileset pack", null, resetTilesetPackToolStripMenuItem_Click);
			resetGraphicsPackToolStripMenuItem = new ToolStripMenuItem("Reset graphics pack", null, resetGraphicsPackToolStripMenuItem_Click);
			resetPaletteSetToolStripMenuItem = new ToolStripMenuItem("Reset palette set", null, resetPaletteSetToolStripMenuItem_Click);
			resetExitPackToolStripMenuItem = new ToolStripMenuItem("Reset exit pack", null, resetExitPackToolStripMenuItem_Click);
			resetNPCMapToolStripMenuItem = new ToolStripMenuItem("Reset NPC map", null, resetNPCMapToolStripMenuItem_Click);
			resetAllComponentsToolStripMenuItem = new ToolStripMenuItem("Reset all components", null, resetAllComponentsToolStripMenuItem_Click);
			resetToolStripMenuItem = new ToolStripMenuItem("&Reset", null, resetLocationDataToolStripMenuItem, resetTilemapPackToolStripMenuItem,
				resetTilesetPackToolStripMenuItem, resetGraphicsPackToolStripMenuItem, resetPaletteSetToolStripMenuItem, resetExitPackToolStripMenuItem,
				resetNPCMapToolStripMenuItem, new ToolStripSeparator(), resetAllComponentsToolStripMenuItem);
			menuStrip = new MenuStrip();
			menuStrip.Items.AddRange(new ToolStripItem[] { exportToolStripMenuItem, resetToolStripMenuItem });

			// toolStrip1: the location number, its name and the search box
			locationNum = new NumericUpDown { Maximum = 0x459, MinimumSize = new Size(55, 0) };
			locationNum.ValueChanged += locationNum_ValueChanged;
			locationName = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DropDownWidth = 300, AutoSize = false, Width = 200 };
			locationName.Items.AddRange(names);
			locationName.SelectedIndexChanged += locationName_SelectedIndexChanged;
			searchBox = new TextBox { MinimumSize = new Size(80, 0) };
			searchBox.TextChanged += searchBox_TextChanged;
			toolStrip1 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip1.Items.AddRange(new ToolStripItem[] { new ToolStripControlHost(locationNum), locationName,
				new ToolStripControlHost(searchBox) { ToolTipText = "Search location names" } });

			// toolStrip2: the editors
			propertiesButton = Button("Props", "Show the properties", propertiesButton_Click, true);
			propertiesButton.Checked = true;
			openTilemap = Button("Map", "Tilemap editor", openTilemap_Click, true);
			openTileset = Button("Tiles", "Tileset editor", openTileset_Click, true);
			openPaletteEditor = Button("Pal", "Palette editor", openPaletteEditor_Click, false);
			openGraphicEditor = Button("Gfx", "Graphic editor", openGraphicEditor_Click, false);
			openPreviewer = Button("Prev", "Previewer", openPreviewer_Click, false);
			hexEditor = Button("Hex", "Hex editor at the location's header", hexEditor_Click, false);
			toolStrip2 = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip2.Items.AddRange(new ToolStripItem[] { propertiesButton, openTilemap, openTileset, openPaletteEditor,
				openGraphicEditor, openPreviewer, hexEditor });

			// searchWindow: the names that contain the search text
			searchResults = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
			searchResults.SelectedIndexChanged += searchResults_SelectedIndexChanged;
			searchWindow = new Form { Text = "Search results", FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false,
				StartPosition = FormStartPosition.Manual, Size = new Size(360, 200), TopMost = true };
			searchWindow.Controls.Add(searchResults);
			searchWindow.FormClosing += editor_FormClosing;

			// statusStrip: the progress of a location build
			progressLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
			progressBar = new ToolStripProgressBar();
			statusStrip = new StatusStrip();
			statusStrip.Items.AddRange(new ToolStripItem[] { progressLabel, progressBar });
			CreateNewLocation = new BackgroundWorker { WorkerReportsProgress = true };
			CreateNewLocation.ProgressChanged += CreateNewLocation_ProgressChanged;

			// tabPageTilemap
			tabPageTilemap = new TabPage("Tilemap");
			TabPage page = tabPageTilemap;
			tilemapPackPTR = Number(page, "Pack pointer", 5, 8, 0, 0xFFFF, true, tilemapPackPTR_ValueChanged);
			disableL1 = Check(page, "Disable L1", 190, 8, disableL1_CheckedChanged);
			tilemapL1Offset = Number(page, "L1 offset", 5, 34, 0, 0xFFFFFF, true, tilemapL1Offset_ValueChanged);
			tilemapL2Offset = Number(page, "L2 offset", 190, 34, 0, 0xFFFFFF, true, tilemapL2Offset_ValueChanged);
			tilemapWidth = Number(page, "Width", 5, 60, 0, 0xFF, false, tilemapSize_ValueChanged);
			tilemapHeight = Number(page, "Height", 190, 60, 0, 0xFF, false, tilemapSize_ValueChanged);
			mapPaletteSetNum = Number(page, "Palette set", 5, 86, 0, 127, false, mapPaletteSetNum_ValueChanged);
			spriteColorSwitch = Number(page, "Sprite colour", 190, 86, 0, 0xFF, false, spriteColorSwitch_ValueChanged);
			byte5Bits = Place(page, new CheckedListBox { CheckOnClick = true, IntegralHeight = false }, 5, 114, 340, 108);
			byte5Bits.Items.AddRange(new object[] { "Byte 5, bit 0", "Byte 5, bit 1", "Byte 5, bit 2", "Byte 5, bit 3", "Byte 5, bit 5", "Byte 5, bit 6", "Use wind drum" });
			byte5Bits.ItemCheck += byte5Bits_ItemCheck;
			tilemodL1ListBox = List(page, 5, 230, 168, 80, tilemodListBox_SelectedIndexChanged);
			tilemodL2ListBox = List(page, 177, 230, 168, 80, tilemodListBox_SelectedIndexChanged);
			tilemodOffset = Number(page, "Tilemod data", 5, 318, 0, 0xFFFFFF, true, tilemod_ValueChanged);
			groupBoxTilemodMemory = Group(page, "Memory", 5, 344, 340, 70);
			tilemodAddress = Number(groupBoxTilemodMemory, "Address", 5, 18, 0x7E2F00, 0x7E2FFF, true, tilemod_ValueChanged);
			tilemodMinimum = Number(groupBoxTilemodMemory, "Minimum", 5, 44, 0, 15, false, tilemod_ValueChanged);
			tilemodMaximum = Number(groupBoxTilemodMemory, "Maximum", 175, 44, 0, 15, false, tilemod_ValueChanged);
			groupBoxTilemodDimen = Group(page, "Area", 5, 418, 340, 70);
			tilemodX = Number(groupBoxTilemodDimen, "X", 5, 18, 0, 63, false, tilemod_ValueChanged);
			tilemodY = Number(groupBoxTilemodDimen, "Y", 175, 18, 0, 63, false, tilemod_ValueChanged);
			tilemodW = Number(groupBoxTilemodDimen, "Width", 5, 44, 0, 63, false, tilemod_ValueChanged);
			tilemodH = Number(groupBoxTilemodDimen, "Height", 175, 44, 0, 63, false, tilemod_ValueChanged);

			// tabPageNPCs
			tabPageNPCs = new TabPage("NPCs");
			page = tabPageNPCs;
			npcMapNum = Number(page, "NPC map", 5, 8, 0, 0xFFFF, true, npcMapNum_ValueChanged);
			npcListBox = List(page, 5, 34, 340, 80, npcListBox_SelectedIndexChanged);
			groupBoxNPCMemory = Group(page, "Memory", 5, 118, 340, 70);
			npcMemoryAddress = Number(groupBoxNPCMemory, "Address", 5, 18, 0x7E0000, 0x7E00FF, true, npcMemoryAddress_ValueChanged);
			npcMemoryMin = Number(groupBoxNPCMemory, "Minimum", 5, 44, 0, 15, false, npcMemoryMin_ValueChanged);
			npcMemoryMax = Number(groupBoxNPCMemory, "Maximum", 175, 44, 0, 15, false, npcMemoryMax_ValueChanged);
			groupBoxNPCProp = Group(page, "Properties", 5, 192, 340, 96);
			npcNPCPack = Number(groupBoxNPCProp, "NPC pack", 5, 18, 0, 0xFF, false, npcNPCPack_ValueChanged);
			npcScript = Number(groupBoxNPCProp, "Script", 175, 18, 0, 0xFFFF, true, npcScript_ValueChanged);
			npcEventsOn = Check(groupBoxNPCProp, "Events on", 5, 44, npcEventsOn_CheckedChanged);
			npcMonster = Check(groupBoxNPCProp, "Monster", 175, 44, npcMonster_CheckedChanged);
			labelNpcType = Caption(groupBoxNPCProp, "Sprite", 5, 70);
			npcTypeByte = Number(groupBoxNPCProp, null, 85, 70, 0, 0xFF, false, npcTypeByte_ValueChanged);
			groupBoxNPCCoord = Group(page, "Positions (X, Y, facing, palette)", 5, 292, 340, 100);
			npcActive0 = Check(groupBoxNPCCoord, "#0", 5, 18, npcActive0_CheckedChanged);
			panelActive0 = Place(groupBoxNPCCoord, new Panel(), 50, 16, 285, 26);
			npcX0 = Number(panelActive0, null, 0, 2, 0, 63, false, npcX0_ValueChanged);
			npcY0 = Number(panelActive0, null, 60, 2, 0, 63, false, npcY0_ValueChanged);
			npcF0 = Combo(panelActive0, 120, 2, 80, facings, npcF0_SelectedIndexChanged);
			npcPal0 = Number(panelActive0, null, 205, 2, 0, 3, false, npcPal0_ValueChanged);
			npcActive1 = Check(groupBoxNPCCoord, "#1", 5, 44, npcActive1_CheckedChanged);
			panelActive1 = Place(groupBoxNPCCoord, new Panel(), 50, 42, 285, 26);
			npcX1 = Number(panelActive1, null, 0, 2, 0, 63, false, npcX1_ValueChanged);
			npcY1 = Number(panelActive1, null, 60, 2, 0, 63, false, npcY1_ValueChanged);
			npcF1 = Combo(panelActive1, 120, 2, 80, facings, npcF1_SelectedIndexChanged);
			npcPal1 = Number(panelActive1, null, 205, 2, 0, 3, false, npcPal1_ValueChanged);
			npcActive2 = Check(groupBoxNPCCoord, "#2", 5, 70, npcActive2_CheckedChanged);
			panelActive2 = Place(groupBoxNPCCoord, new Panel(), 50, 68, 285, 26);
			npcX2 = Number(panelActive2, null, 0, 2, 0, 63, false, npcX2_ValueChanged);
			npcY2 = Number(panelActive2, null, 60, 2, 0, 63, false, npcY2_ValueChanged);
			npcF2 = Combo(panelActive2, 120, 2, 80, facings, npcF2_SelectedIndexChanged);
			npcPal2 = Number(panelActive2, null, 205, 2, 0, 3, false, npcPal2_ValueChanged);

			// tabPageExits
			tabPageExits = new TabPage("Exits");
			page = tabPageExits;
			exitPackNum = Number(page, "Exit pack", 5, 8, 0, 0xFFFF, true, exitPackNum_ValueChanged);
			exitsEnterEvent = Number(page, "Entrance", 5, 34, 0, 0xFFF, true, exitsEnterEvent_ValueChanged);
			exitsUpperBits = Number(page, "Upper bits", 175, 34, 0, 15, false, exitsUpperBits_ValueChanged);
			exitsListBox = List(page, 5, 60, 340, 80, exitsListBox_SelectedIndexChanged);
			groupBoxExitProp = Group(page, "Exit", 5, 144, 340, 186);
			labelDest = Caption(groupBoxExitProp, "Dest. Index", 5, 18);
			exitsDestIndex = Number(groupBoxExitProp, null, 85, 18, 0, 0xFFF, true, exitsDestIndex_ValueChanged);
			exitFunction = Number(groupBoxExitProp, "Function", 175, 18, 0, 7, false, exitFunction_ValueChanged);
			exitExitField = Check(groupBoxExitProp, "Exit field", 5, 44, exitExitField_CheckedChanged);
			exitD15 = Check(groupBoxExitProp, "D15", 175, 44, exitD15_CheckedChanged);
			groupBoxDest = Group(groupBoxExitProp, "Destination", 5, 70, 330, 108);
			exitsDestination = Combo(groupBoxDest, 5, 18, 320, names, exitsDestination_SelectedIndexChanged);
			exitsDestX = Number(groupBoxDest, "X", 5, 46, 0, 63, false, exitsDestX_ValueChanged);
			exitsDestY = Number(groupBoxDest, "Y", 170, 46, 0, 63, false, exitsDestY_ValueChanged);
			Caption(groupBoxDest, "Facing", 5, 74);
			exitsDestF = Combo(groupBoxDest, 80, 74, 80, facings, exitsDestF_SelectedIndexChanged);

			// tabControl
			tabControl = new TabControl { Dock = DockStyle.Fill };
			tabControl.TabPages.AddRange(new TabPage[] { tabPageTilemap, tabPageNPCs, tabPageExits });

			// Locations
			ClientSize = new Size(364, 640);
			Controls.Add(tabControl);
			Controls.Add(statusStrip);
			Controls.Add(toolStrip2);
			Controls.Add(toolStrip1);
			Controls.Add(menuStrip);
			MainMenuStrip = menuStrip;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(0, 0);
			Text = "LOCATIONS";
			FormClosing += Locations_FormClosing;
			FormClosed += Locations_FormClosed;
			ResumeLayout(false);
			PerformLayout();
		}

		#region Control builders

		private static T Place<T>(Control parent, T control, int x, int y, int width, int height = 0) where T : Control
		{
			// A height of 0 or less keeps the control's default height.
			control.SetBounds(x, y, width, height > 0 ? height : control.Height);
			parent.Controls.Add(control);
			return control;
		}

		private static Label Caption(Control parent, string text, int x, int y)
		{
			// AutoSize sizes the label despite the width of 0; the 3-pixel drop lines it up with
			// the control beside it.
			return Place(parent, new Label { Text = text, AutoSize = true }, x, y + 3, 0);
		}

		private static ToolStripButton Button(string text, string toolTip, EventHandler click, bool checkOnClick)
		{
			return new ToolStripButton(text, null, click) { ToolTipText = toolTip, CheckOnClick = checkOnClick };
		}

		/// <summary>
		/// A NumericUpDown with its caption to the left (none if text is null).
		/// </summary>
		private NumericUpDown Number(Control parent, string text, int x, int y, int minimum, int maximum, bool hex, EventHandler changed)
		{
			if (text != null)
			{
				Caption(parent, text, x, y);
				// The caption takes 80 pixels, and the control starts after it.
				x += 80;
			}
			// Hex fields are 75 pixels wide and the others 55.
			NumericUpDown number = Place(parent, new NumericUpDown { Maximum = maximum, Minimum = minimum, Hexadecimal = hex }, x, y, hex ? 75 : 55);
			number.ValueChanged += changed;
			// Handlers run in the order they were added, so the control's own handler runs before
			// MarkModified.
			number.ValueChanged += MarkModified;
			return number;
		}

		private CheckBox Check(Control parent, string text, int x, int y, EventHandler changed)
		{
			CheckBox check = Place(parent, new CheckBox { Text = text, ForeColor = Color.Gray, AutoSize = true }, x, y + 2, 0);
			check.CheckedChanged += changed;
			check.CheckedChanged += MarkModified;
			return check;
		}

		private ComboBox Combo(Control parent, int x, int y, int width, string[] items, EventHandler changed)
		{
			ComboBox combo = Place(parent, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, x, y, width);
			combo.Items.AddRange(items);
			combo.SelectedIndexChanged += changed;
			combo.SelectedIndexChanged += MarkModified;
			return combo;
		}

		private static ListBox List(Control parent, int x, int y, int width, int height, EventHandler changed)
		{
			// Lists get no MarkModified, because a selection is not an edit.
			ListBox list = Place(parent, new ListBox { IntegralHeight = false }, x, y, width, height);
			list.SelectedIndexChanged += changed;
			return list;
		}

		private static GroupBox Group(Control parent, string text, int x, int y, int width, int height)
		{
			return Place(parent, new GroupBox { Text = text }, x, y, width, height);
		}

		#endregion

		#endregion
	}
}
