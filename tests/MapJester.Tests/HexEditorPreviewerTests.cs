/*
 * Checks the hex editor's compare view and the Previewer's launch against TestRom's image,
 * reaching private fields and methods through Private. The launch tests run a stub emulator, found
 * by climbing from the test folder. The stub is used twice: once by the previewer, and once
 * started directly on the preview file, where it prints the title and the new-game start. The
 * emulator setting is pointed at the stub and put back in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MAPJESTER;
using Xunit;

namespace MapJester.Tests
{
	public class HexEditorPreviewerTests
	{
		/// <summary>
		/// Climbs one directory at a time until a stubs/emulator/emulator file exists below it.
		/// </summary>
		private static string Emulator()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs", "emulator", "emulator")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return Path.Combine(dir, "stubs", "emulator", "emulator");
		}

		private static string Preview(string path)
		{
			// The preview sits beside the image, with the same name and the extension
			// .preview.smc.
			return Path.ChangeExtension(path, ".preview.smc");
		}

		[Fact]
		public void CompareMarksTheChangedBytesInRed()
		{
			TestRom.Open();
			int offset = 0xB73DC + 3; // location 0's palette set byte
			// Flipping every bit gives Compare exactly one changed byte.
			Model.ROM[offset] ^= 0xFF;
			HexEditor editor = Model.HexEditor;
			editor.SetOffset(0xB73DC);
			editor.Compare();

			// Rows hold 16 bytes and sub-item 0 is the address, so 0xB73DF falls in row 0xB73D,
			// column 15, which is sub-item 16.
			ListViewItem row = ((ListView)Private.Field(editor, "view")).Items[offset / 16];
			Assert.Equal(offset / 16 * 16, Convert.ToInt32(row.Text, 16));
			Assert.Equal(Color.Red, row.SubItems[1 + offset % 16].ForeColor);
			Assert.NotEqual(Color.Red, row.SubItems[2 + offset % 16].ForeColor);
			ListBox changes = (ListBox)Private.Field(editor, "changes");
			// Each change is listed as its six-digit hex offset with a count in brackets.
			Assert.Equal(new object[] { offset.ToString("X6") + " (1)" }, changes.Items.Cast<object>().ToArray());
		}

		[Fact]
		public void LaunchStartsANewGameThroughTheChosenEntrance()
		{
			string saved = MAPJESTER.Properties.Settings.Default.EmulatorPath;
			MAPJESTER.Properties.Settings.Default.EmulatorPath = Emulator();
			try
			{
				string path = TestRom.Open();
				// Destination 5 is the one entrance into location 1.
				using (Previewer previewer = new Previewer(1, EType.Location))
				{
					ListView list = (ListView)Private.Field(previewer, "entranceList");
					Assert.Equal(new[] { "5", "3", "4", "2" }, Assert.Single(list.Items.Cast<ListViewItem>()).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
					// Destination records are 4 bytes each; this is destination 5's record.
					byte[] record = Bits.GetBytes(Model.ROM, 0xB49DC + 5 * 4, 4);
					using (Process emulator = (Process)Private.Invoke(previewer, "Launch"))
					{
						Assert.True(emulator.WaitForExit(20000));
						Assert.Equal(0, emulator.ExitCode);
					}

					byte[] preview = File.ReadAllBytes(Preview(path));
					// The preview carries destination 5's record in slot 0, the slot the stub
					// reads as the new-game start.
					Assert.Equal(record, Bits.GetBytes(preview, 0xB49DC, 4));
					// A checksum word and its complement always XOR to 0xFFFF, so this shows the
					// header checksum was rewritten.
					Assert.Equal(0xFFFF, Bits.GetShort(preview, 0xFFDC) ^ Bits.GetShort(preview, 0xFFDE));
					// The image itself and the entrance are left as they were.
					Assert.Equal(new byte[4], Bits.GetBytes(Model.ROM, 0xB49DC, 4));
					Assert.Equal(5, Model.Destinations[5].Index);

					ProcessStartInfo start = new ProcessStartInfo(Emulator(), "\"" + Preview(path) + "\"");
					start.UseShellExecute = false;
					start.RedirectStandardOutput = true;
					using (Process run = Process.Start(start))
					{
						string output = run.StandardOutput.ReadToEnd();
						run.WaitForExit();
						Assert.Equal("Title: " + TestRom.Title + "\nNew game starts at location 1, X 3, Y 4\n", output);
					}
				}
				File.Delete(Preview(path));
			}
			finally
			{
				MAPJESTER.Properties.Settings.Default.EmulatorPath = saved;
			}
		}

		[Fact]
		public void LaunchWithNoEntranceSaysSoAndLaunchesNothing()
		{
			string path = TestRom.Open();
			using (Previewer previewer = new Previewer(2, EType.Location))
			{
				// Starting from a non-null value, the Null check proves Launch ran and returned
				// null.
				object launched = "not run";
				List<string> shown = Dialogs.Answer(() => launched = Private.Invoke(previewer, "Launch"), DialogResult.OK);
				Assert.Null(launched);
				Assert.Contains("No entrance leads into location 2", Assert.Single(shown));
				Assert.False(File.Exists(Preview(path)));
			}
		}
	}
}
