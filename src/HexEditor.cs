using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Lists the ROM image in rows of 16 hex bytes and, after Compare, marks in red the bytes that
	/// differ from the image as it was loaded.
	/// </summary>
	public class HexEditor : Form
	{
		#region Fields
		private byte[] original; // the image as loaded
		private bool compare; // set by Compare: changed bytes are shown in red
		private ListView view;
		private NumericUpDown offsetBox;
		private ListBox changes;
		#endregion

		/// <summary>
		/// The image shown. It is read from Model.ROM each time rather than kept, since a save puts
		/// a new array there.
		/// </summary>
		private byte[] rom
		{
			get { return Model.ROM; }
			set { Model.ROM = value; }
		}

		/// <summary>
		/// current is the image being edited (Model.ROM when the ROM is read), original a copy of it
		/// as loaded.
		/// </summary>
		public HexEditor(byte[] current, byte[] original)
		{
			this.original = original;
			Text = "HEX EDITOR - MAP JESTER";
			Size = new Size(800, 560);
			Font mono = new Font(FontFamily.GenericMonospace, 9);

			view = new ListView();
			view.Dock = DockStyle.Fill;
			view.View = View.Details;
			view.FullRowSelect = true;
			view.Font = mono;
			view.Columns.Add("Offset", 72);
			for (int i = 0; i < 16; i++)
				view.Columns.Add(i.ToString("X2"), 26);
			view.Columns.Add("ASCII", 150);
			view.VirtualMode = true;
			view.VirtualListSize = (current.Length + 15) / 16;
			view.RetrieveVirtualItem += view_RetrieveVirtualItem;

			Label label = new Label();
			label.Text = "Offset";
			label.AutoSize = true;
			label.Location = new Point(4, 7);
			offsetBox = new NumericUpDown();
			offsetBox.Hexadecimal = true;
			offsetBox.Maximum = current.Length - 1;
			offsetBox.Location = new Point(52, 4);
			offsetBox.Width = 90;
			offsetBox.ValueChanged += offsetBox_ValueChanged;
			Panel top = new Panel();
			top.Dock = DockStyle.Top;
			top.Height = 30;
			top.Controls.Add(label);
			top.Controls.Add(offsetBox);

			changes = new ListBox();
			changes.Dock = DockStyle.Right;
			changes.Width = 150;
			changes.Font = mono;
			changes.SelectedIndexChanged += changes_SelectedIndexChanged;

			Controls.Add(view);
			Controls.Add(changes);
			Controls.Add(top);
		}

		#region Methods

		/// <summary>
		/// Moves the view to the row holding offset and marks that byte.
		/// </summary>
		public void SetOffset(int offset)
		{
			offsetBox.Value = offset;
			// Setting the same value raises no ValueChanged, so the view is moved here as well.
			ShowOffset();
		}

		/// <summary>
		/// Marks in red the bytes that differ from the image as loaded and lists where they are,
		/// one line per run of changed bytes.
		/// </summary>
		public void Compare()
		{
			compare = true;
			List<string> runs = new List<string>();
			for (int i = 0; i < original.Length && i < rom.Length; i++)
			{
				if (rom[i] == original[i])
					continue;
				int start = i;
				while (i + 1 < original.Length && i + 1 < rom.Length && rom[i + 1] != original[i + 1])
					i++;
				runs.Add(start.ToString("X6") + " (" + (i - start + 1) + ")");
			}
			changes.BeginUpdate();
			changes.Items.Clear();
			changes.Items.AddRange(runs.ToArray());
			changes.EndUpdate();
			view.Invalidate();
		}

		private void ShowOffset()
		{
			view.TopItem = view.Items[(int)offsetBox.Value / 16];
			view.Invalidate();
		}

		#endregion

		#region Event Handlers

		private void view_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
		{
			int start = e.ItemIndex * 16;
			ListViewItem item = new ListViewItem(start.ToString("X6"));
			item.UseItemStyleForSubItems = false;
			char[] ascii = new char[16];
			for (int i = 0; i < 16; i++)
			{
				int offset = start + i;
				if (rom == null || offset >= rom.Length)
				{
					item.SubItems.Add("");
					ascii[i] = ' ';
					continue;
				}
				byte b = rom[offset];
				ListViewItem.ListViewSubItem cell = item.SubItems.Add(b.ToString("X2"));
				if (compare && offset < original.Length && b != original[offset])
					cell.ForeColor = Color.Red;
				if (offset == (int)offsetBox.Value)
					cell.BackColor = Color.LightSkyBlue;
				ascii[i] = b >= 0x20 && b < 0x7F ? (char)b : '.';
			}
			item.SubItems.Add(new string(ascii));
			e.Item = item;
		}

		private void offsetBox_ValueChanged(object sender, EventArgs e)
		{
			ShowOffset();
		}

		private void changes_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (changes.SelectedItem != null)
				SetOffset(Convert.ToInt32(((string)changes.SelectedItem).Substring(0, 6), 16));
		}

		/// <summary>
		/// Closing only hides the window, so the menus can show it again.
		/// </summary>
		/// <summary>
		/// The view scrolls only once the window is shown, so an offset set before is shown then.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible)
				ShowOffset();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}

		#endregion
	}
}
