using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 5): declared so the program builds; the editor belongs to issue 5.
	public class TilemapEditor : Form
	{
		public bool Modified { get; set; }
		public PictureBox Picture { get; private set; }

		public TilemapEditor(Locations owner, Location location, LocationTilemap tilemap, SoliditySet soliditySet, Tileset tileset, Overlay overlay, PaletteEditor paletteEditor, TilesetEditor tilesetEditor)
		{
			Picture = new PictureBox();
		}

		public void Reload(Locations owner, Location location, LocationTilemap tilemap, SoliditySet soliditySet, Tileset tileset, Overlay overlay, PaletteEditor paletteEditor, TilesetEditor tilesetEditor)
		{
		}
	}
}
