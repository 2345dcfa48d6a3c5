using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 7): declared so the program builds; the editor belongs to issue 7.
	public class GraphicEditor : Form
	{
		public GraphicEditor(Delegate update, byte[] graphics, int length, int offset, PaletteSet paletteSet, int palette, byte format)
		{
		}

		public void Reload(Delegate update, byte[] graphics, int length, int offset, PaletteSet paletteSet, int palette, byte format)
		{
		}
	}
}
