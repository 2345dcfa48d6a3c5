using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 8): declared so the program builds; the editor belongs to issue 8.
	public class HexEditor : Form
	{
		public HexEditor(byte[] current, byte[] original)
		{
		}

		public void SetOffset(int offset)
		{
		}

		public void Compare()
		{
		}
	}
}
