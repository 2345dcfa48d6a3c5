using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Lists the entrances into a location and runs the emulator on a copy of the image in which
	/// a new game starts through the chosen entrance.
	/// </summary>
	public class Previewer : Form
	{
		#region Fields
		private int index; // the location previewed
		private List<Destination> entrances = new List<Destination>();
		private ListView entranceList;
		private Properties.Settings settings = Properties.Settings.Default;
		#endregion

		private byte[] rom
		{
			get { return Model.ROM; }
			set { Model.ROM = value; }
		}

		public Previewer(int index, EType type)
		{
			Text = "PREVIEWER - MAP JESTER";
			Size = new Size(320, 360);

			entranceList = new ListView();
			entranceList.Dock = DockStyle.Fill;
			entranceList.View = View.Details;
			entranceList.FullRowSelect = true;
			entranceList.HideSelection = false;
			entranceList.MultiSelect = false;
			entranceList.Columns.Add("Destination", 90);
			entranceList.Columns.Add("X", 50);
			entranceList.Columns.Add("Y", 50);
			entranceList.Columns.Add("Facing", 60);

			Button launch = new Button();
			launch.Text = "Launch";
			launch.Dock = DockStyle.Bottom;
			launch.Click += launch_Click;

			Controls.Add(entranceList);
			Controls.Add(launch);
			Reload(index, type);
		}

		#region Methods

		/// <summary>
		/// Lists the destinations that lead into the location and chooses the first.
		/// </summary>
		public void Reload(int index, EType type)
		{
			this.index = index;
			Text = "PREVIEWER - Location " + index + " - MAP JESTER";
			entrances.Clear();
			entranceList.BeginUpdate();
			entranceList.Items.Clear();
			foreach (Destination destination in Model.Destinations)
			{
				if (destination.Dst != index)
					continue;
				entrances.Add(destination);
				ListViewItem item = new ListViewItem(destination.Index.ToString());
				item.SubItems.Add(destination.DstX.ToString());
				item.SubItems.Add(destination.DstY.ToString());
				item.SubItems.Add(destination.DstF.ToString());
				entranceList.Items.Add(item);
			}
			if (entranceList.Items.Count > 0)
				entranceList.Items[0].Selected = true;
			entranceList.EndUpdate();
		}

		/// <summary>
		/// Writes the preview copy beside the ROM file (game.smc gives game.preview.smc) with
		/// destination 0, where a new game starts, set to the chosen entrance and the checksum set
		/// as a save sets it, then runs the emulator on it. Returns the emulator's process, or null
		/// when nothing was launched.
		/// </summary>
		private Process Launch()
		{
			if (entrances.Count == 0)
			{
				MessageBox.Show("No entrance leads into location " + index + ", so there is nothing to preview.", "MAP JESTER");
				return null;
			}
			Destination entrance = entrances[entranceList.SelectedIndices.Count > 0 ? entranceList.SelectedIndices[0] : 0];
			if (settings.EmulatorPath == "")
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Title = "Choose the emulator";
				if (dialog.ShowDialog() != DialogResult.OK)
					return null;
				settings.EmulatorPath = dialog.FileName;
				settings.Save();
			}

			// The entrance is written as record 0 into the copy by its own Assemble, which writes
			// into Model.ROM, so the copy stands in for the image until it is done.
			byte[] image = rom;
			byte[] preview = Bits.Copy(image);
			int number = entrance.Index;
			try
			{
				rom = preview;
				entrance.Index = 0;
				entrance.Assemble();
				Model.SetRomChecksum();
			}
			finally
			{
				entrance.Index = number;
				rom = image;
			}
			string fileName = Model.FileName;
			string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)),
				Path.GetFileNameWithoutExtension(fileName) + ".preview" + Path.GetExtension(fileName));
			try
			{
				File.WriteAllBytes(path, preview);
				ProcessStartInfo start = new ProcessStartInfo(settings.EmulatorPath, "\"" + path + "\"");
				start.UseShellExecute = false;
				return Process.Start(start);
			}
			catch (Exception e)
			{
				MessageBox.Show("Map Jester was unable to launch the preview.\n\n" + e.Message, "MAP JESTER", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return null;
			}
		}

		#endregion

		#region Event Handlers

		private void launch_Click(object sender, EventArgs e)
		{
			Launch();
		}

		#endregion
	}
}
