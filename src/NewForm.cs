using System.Windows.Forms;

namespace MAPJESTER
{
	// SKELETON (issue 4): declared so the program builds; the bodies belong to issue 4.
	public class NewForm : Form
	{
		public bool Updating { get; set; }
		public bool Modified { get; set; }

		public string GetDirectoryPath(string caption) { throw new System.NotImplementedException(); }
		public bool CreateDir(string path) { throw new System.NotImplementedException(); }
		public bool VerifyReset(string what) { throw new System.NotImplementedException(); }
	}
}
