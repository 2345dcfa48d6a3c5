using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 4): declared so the program builds; the form belongs to issue 4.
	public partial class Locations
	{
		private int index;
		private Location location;
		public ExitPack ExitPack { get; set; }
		private TilesetPack tilesetPack { get; set; }
		private GraphicsPack graphicsPack { get; set; }
		private PaletteSet[] paletteSets { get { return Model.PaletteSets; } }
		private bool fullUpdate;
		private bool updatingLocation;
		private bool closingEditor;
		private LocationTilemap tilemap;
		private Tileset tileset;
		private SoliditySet soliditySet;
		private State state = State.Instance;
		private TilemapEditor tilemapEditor;
		private TilesetEditor tilesetEditor;
		private PaletteEditor paletteEditor;
		private GraphicEditor graphicEditor;
		private Previewer previewer;
		private Form searchWindow;
		private Overlay overlay;
		private Properties.Settings settings = Properties.Settings.Default;
		private string fullPath;
		private BackgroundWorker CreateNewLocation;

		private ListBox exitsListBox, npcListBox, tilemodL1ListBox, tilemodL2ListBox;
		private NumericUpDown npcX0, npcY0, npcX1, npcY1, npcX2, npcY2;
		private NumericUpDown exitPackNum, exitsEnterEvent, exitsUpperBits, exitFunction, exitsDestIndex, exitsDestX, exitsDestY;
		private NumericUpDown npcMapNum, npcMemoryAddress, npcMemoryMin, npcMemoryMax, npcNPCPack, npcScript, npcTypeByte, npcPal0, npcPal1, npcPal2;
		private NumericUpDown tilemapPackPTR, tilemapL1Offset, tilemapL2Offset, tilemapWidth, tilemapHeight, mapPaletteSetNum, spriteColorSwitch;
		private NumericUpDown tilemodOffset, tilemodAddress, tilemodMinimum, tilemodMaximum, tilemodX, tilemodY, tilemodW, tilemodH, locationNum;
		private ComboBox exitsDestination, exitsDestF, npcF0, npcF1, npcF2;
		private CheckBox exitExitField, exitD15, npcEventsOn, npcMonster, disableL1, npcActive0, npcActive1, npcActive2;
		private CheckedListBox byte5Bits;
		private GroupBox groupBoxExitProp, groupBoxDest, groupBoxNPCMemory, groupBoxNPCProp, groupBoxNPCCoord, groupBoxTilemodMemory, groupBoxTilemodDimen;
		private Panel panelActive0, panelActive1, panelActive2;
		private Label labelDest, labelNpcType;
		private PictureBox picture;
		private TabControl tabControl;
		private ToolStripButton propertiesButton, openTileset, openTilemap, openPaletteEditor, openGraphicEditor, openPreviewer, hexEditor;

		public Locations()
		{
		}

		private void locationNum_ValueChanged(object sender, EventArgs e) { throw new NotImplementedException(); }
		private void RefreshLocation() { throw new NotImplementedException(); }
		private void CreateNewLocation_ResetControls() { throw new NotImplementedException(); }
		private void Assemble() { throw new NotImplementedException(); }
	}
}
