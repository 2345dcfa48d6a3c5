using System;
using System.IO;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// The base of the editor forms: the flags their handlers share and the folder and reset
	/// questions they ask.
	/// </summary>
	public class NewForm : Form
	{
		/// <summary>
		/// Set while the form fills its controls, so the change handlers don't write back.
		/// </summary>
		public bool Updating { get; set; }
		/// <summary>
		/// Set when the user changes a value, cleared when the changes are written to the ROM.
		/// </summary>
		public bool Modified { get; set; }

		private string lastDirectory; // the last folder chosen

		/// <summary>
		/// Asks for a folder, starting in the last one chosen or else the ROM's. Returns null when
		/// the dialog is cancelled.
		/// </summary>
		public string GetDirectoryPath(string caption)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = caption;
				dialog.SelectedPath = lastDirectory ?? Path.GetDirectoryName(Path.GetFullPath(Model.FileName));
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return null;
				}
				return lastDirectory = dialog.SelectedPath;
			}
		}

		/// <summary>
		/// Creates the folder if it is missing. Shows why and returns false when that fails.
		/// </summary>
		public bool CreateDir(string path)
		{
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception e)
			{
				MessageBox.Show("Map Jester was unable to create the folder " + path + ".\n\n" + e.Message, "MAP JESTER", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Asks whether to throw away the changes to what is named and read it again from the ROM.
		/// </summary>
		public bool VerifyReset(string what)
		{
			return MessageBox.Show("You're about to undo all changes to the " + what + ". Go ahead with reset?", "MAP JESTER",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
		}
	}
}
