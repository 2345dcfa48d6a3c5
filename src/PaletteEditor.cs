using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 7): declared so the program builds; the editor belongs to issue 7.
	public class PaletteEditor : Form
	{
		public PaletteEditor(Delegate update, PaletteSet paletteSet, int count, int start, int rows)
		{
		}

		public void Reload(Delegate update, PaletteSet paletteSet, int count, int start, int rows)
		{
		}
	}
}
