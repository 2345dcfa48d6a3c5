/*
 * Runs the main window: a File menu that reads and writes the ROM through Model, a recent-files
 * list kept in Model.History, and an Editors menu for the Locations editor and the hex editor.
 * Opening another ROM or closing the window first closes the Locations editor, and nothing else
 * happens unless that succeeds. An MD5 checksum taken after each load or save lets closing ask to
 * save when the ROM has changed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// The main window: opens and saves the ROM, lists the recent files and opens the editors.
	/// </summary>
	public class MainWindow : Form, IMRUClient
	{
		private ToolStripMenuItem recentFiles;
		private ToolStripStatusLabel status;
		private Locations locations;

		public MainWindow()
		{
			Text = "MAP JESTER";
			Size = new System.Drawing.Size(640, 160);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			recentFiles = new ToolStripMenuItem("Recent Files");
			file.DropDownItems.Add("&Open ROM...", null, open_Click);
			file.DropDownItems.Add(recentFiles);
			file.DropDownItems.Add("&Save", null, save_Click);
			file.DropDownItems.Add("E&xit", null, delegate { Close(); });
			ToolStripMenuItem editors = new ToolStripMenuItem("&Editors");
			editors.DropDownItems.Add("&Locations", null, locations_Click);
			editors.DropDownItems.Add("&Hex Editor", null, hexEditor_Click);
			menu.Items.Add(file);
			menu.Items.Add(editors);

			StatusStrip statusStrip = new StatusStrip();
			status = new ToolStripStatusLabel("No ROM loaded");
			statusStrip.Items.Add(status);

			Controls.Add(statusStrip);
			Controls.Add(menu);
			MainMenuStrip = menu;
			RefreshRecentFiles();
		}

		/// <summary>
		/// Reads the ROM afresh, puts it at the top of the recent files and shows its values.
		/// </summary>
		public void OpenMRUFile(string fileName)
		{
			// If the Locations editor stays open, the new ROM is not loaded and the current one is
			// kept.
			if (!CloseLocations())
				return;
			// The hex editor of the previous ROM is disposed before the model is cleared.
			if (Model.HexEditor != null)
				Model.HexEditor.Dispose();
			Model.ClearModel();
			Model.FileName = fileName;
			// On a failed read the history is left as it was.
			if (!Model.ReadRom())
			{
				status.Text = "No ROM loaded";
				return;
			}
			// Taken right after reading, so a later mismatch means the ROM was changed.
			Model.CreateNewMD5Checksum();
			// Rebuilds the history with this file first and drops any earlier copy of it; for
			// example, opening b over "a\r\nb\r\n" gives "b\r\na\r\n".
			string history = fileName + "\r\n";
			foreach (string line in (Model.History ?? "").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (line != fileName)
					history += line + "\r\n";
			}
			Model.History = history;
			Properties.Settings.Default.Save();
			RefreshRecentFiles();
			ShowStatus();
		}

		/// <summary>
		/// The Locations editor works on the open ROM's objects and writes its edits into the ROM when
		/// it closes: it closes first (asking to save). False when it stays open.
		/// </summary>
		private bool CloseLocations()
		{
			if (locations != null && !locations.IsDisposed)
				locations.Close();
			// The editor's own closing handler may cancel Close; the form then stays undisposed
			// and this returns false.
			return locations == null || locations.IsDisposed;
		}

		private void ShowStatus()
		{
			status.Text = Model.GetRomName().Trim() + " | " + Model.GameCode() + " | " +
				(Model.HeaderPresent() ? "Header" : "No header") + " | Checksum " + Model.RomChecksum();
		}

		private void RefreshRecentFiles()
		{
			recentFiles.DropDownItems.Clear();
			foreach (string line in (Model.History ?? "").Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Each menu item captures its own copy of the name, so it opens its own file.
				string fileName = line;
				recentFiles.DropDownItems.Add(fileName, null, delegate { OpenMRUFile(fileName); });
			}
		}

		private void open_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "ROM images (*.smc;*.sfc)|*.smc;*.sfc|All files (*.*)|*.*";
			if (dialog.ShowDialog() == DialogResult.OK)
				OpenMRUFile(dialog.FileName);
		}

		private void save_Click(object sender, EventArgs e)
		{
			if (Model.ROM == null)
				return;
			// The checksum is renewed only when the write succeeds.
			if (Model.WriteRom())
			{
				Model.CreateNewMD5Checksum();
				ShowStatus();
			}
		}

		private void locations_Click(object sender, EventArgs e)
		{
			if (Model.ROM == null)
			{
				MessageBox.Show("Open a ROM first.", "MAP JESTER");
				return;
			}
			// A closed Locations form is disposed, so a new one is built; an open one is just
			// brought to the front.
			if (locations == null || locations.IsDisposed)
				locations = new Locations();
			locations.Show();
			locations.BringToFront();
		}

		private void hexEditor_Click(object sender, EventArgs e)
		{
			if (Model.HexEditor == null)
				return;
			Model.HexEditor.Compare();
			Model.HexEditor.Show();
			Model.HexEditor.BringToFront();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!CloseLocations())
			{
				e.Cancel = true;
				return;
			}
			// The checksum comparison finds edits made by any editor since the last load or save.
			if (Model.ROM != null && !Model.VerifyMD5Checksum())
			{
				DialogResult answer = MessageBox.Show("The ROM has changed.\n\nWould you like to save it?", "MAP JESTER", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
				if (answer == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				// With No, nothing is written and the window closes.
				if (answer == DialogResult.Yes)
					Model.WriteRom();
			}
			base.OnFormClosing(e);
		}
	}
}
