using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 8): declared so the program builds; the previewer belongs to issue 8.
	public class Previewer : Form
	{
		public Previewer(int index, EType type)
		{
		}

		public void Reload(int index, EType type)
		{
		}
	}
}
