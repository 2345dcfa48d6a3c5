using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 6): declared so the program builds; the editor belongs to issue 6.
	public class TilesetEditor : Form
	{
		public bool Modified { get; set; }
		public int Layer { get; set; }
		/// <summary>The tile the tilemap editor draws with.</summary>
		public int SelectedTile { get; set; }
		public Form TileEditor { get; set; }

		public TilesetEditor(Tileset tileset, SoliditySet soliditySet, Delegate update, PaletteSet paletteSet, Overlay overlay)
		{
		}

		public void Reload(Tileset tileset, SoliditySet soliditySet, Delegate update, PaletteSet paletteSet, Overlay overlay)
		{
		}

		public void EnableLayers(bool l1, bool l2, bool l3)
		{
		}
	}
}
