/*
 * xUnit tests that drive MainWindow and the static Model through opening, editing, saving and
 * reopening images written to temp files, then check the bytes on disk, the recent-files menu,
 * exit prompts, header handling and backups. Dialogs.Answer stands in for the user at message
 * boxes, and Private reaches the window's private controls and handlers. Because Model and the
 * settings are shared static state, test parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using MAPJESTER;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapJester.Tests
{
	public class ModelTests
	{
		/// <summary>
		/// Makes a zeroed 1 MiB headerless image with the title space-padded to 0x15 characters at
		/// 0xFFC0 and a four-character code at 0xFFB2. The marker 0x56 at 0x1234 lets a test see
		/// whether offsets shifted after a header was stripped.
		/// </summary>
		private static byte[] Image(string title)
		{
			byte[] image = new byte[0x100000];
			Encoding.ASCII.GetBytes(title.PadRight(0x15)).CopyTo(image, 0xFFC0);
			Encoding.ASCII.GetBytes("AJEJ").CopyTo(image, 0xFFB2);
			image[0x1234] = 0x56;
			return image;
		}

		/// <summary>
		/// Each call makes a new file named by a GUID in "N" form, so tests never share a path; the
		/// files are left behind.
		/// </summary>
		private static string Write(byte[] data)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".smc");
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>
		/// Sums every byte and keeps the low 16 bits, e.g. a total of 0x1234F gives 0x234F.
		/// </summary>
		private static int Sum(byte[] data)
		{
			int sum = 0;
			foreach (byte b in data)
				sum += b;
			return sum & 0xFFFF;
		}

		[Fact]
		public void OpenSaveAndReopenKeepsTheImageAndSetsTheChecksumWords()
		{
			byte[] image = Image("SAVE TEST");
			string path = Write(image);
			using (MainWindow window = new MainWindow())
			{
				window.OpenMRUFile(path);
				Assert.Equal(image, Model.ROM);
				Assert.Equal("SAVE TEST", Model.GetRomName().Trim());
				Assert.Equal("AJEJ", Model.GameCode());
				Assert.False(Model.HeaderPresent());

				Model.ROM[0x2000] = 0x77;
				Assert.False(Model.VerifyMD5Checksum());
				// The sum is taken before WriteRom, over the image as edited, whose checksum words
				// are still zero here; the saved words must match it.
				int sum = Sum(Model.ROM);
				Assert.True(Model.WriteRom());

				byte[] saved = File.ReadAllBytes(path);
				Assert.Equal(sum, Bits.GetShort(saved, 0xFFDE));
				// The word at 0xFFDC must be the complement of the one at 0xFFDE, so the two
				// always add to 0xFFFF.
				Assert.Equal(sum ^ 0xFFFF, Bits.GetShort(saved, 0xFFDC));
				Assert.Equal(0x77, saved[0x2000]);

				window.OpenMRUFile(path);
				Assert.Equal(saved, Model.ROM);
				// The path just opened heads the history, ended by CRLF.
				Assert.StartsWith(path + "\r\n", Model.History);
			}
		}

		[Fact]
		public void RecentFilesReopenTheFirstAndExitAsksToSaveAChangedImage()
		{
			string first = Write(Image("FIRST"));
			string second = Write(Image("SECOND"));
			MainWindow window = new MainWindow();
			window.Show();
			window.OpenMRUFile(first);
			window.OpenMRUFile(second);
			ToolStripStatusLabel status = Private.Field<ToolStripStatusLabel>(window, "status");
			// The status text begins with the title of the file opened last.
			Assert.StartsWith("SECOND", status.Text);

			ToolStripMenuItem recent = Private.Field<ToolStripMenuItem>(window, "recentFiles");
			Assert.Equal(second, recent.DropDownItems[0].Text);
			// Entry 0 is the most recent file, so entry 1 is the first file, which this click
			// reopens.
			recent.DropDownItems[1].PerformClick();
			Assert.StartsWith("FIRST", status.Text);
			Assert.Equal("FIRST", Model.GetRomName().Trim());

			window.Close();
			Assert.True(window.IsDisposed);
			window = new MainWindow();
			window.Show();
			window.OpenMRUFile(first);
			Model.ROM[0x3000] = 1;
			// Cancel at the unsaved-changes question must leave the window open.
			List<string> asked = Dialogs.Answer(window.Close, DialogResult.Cancel);
			Assert.Contains("changed", asked.Single());
			Assert.False(window.IsDisposed);
			Dialogs.Answer(window.Close, DialogResult.Yes);
			Assert.True(window.IsDisposed);
			// Answering Yes writes the edited byte to the file before the window closes.
			Assert.Equal(1, File.ReadAllBytes(first)[0x3000]);

			// An edit left in the Locations editor is asked about first; Cancel keeps both windows.
			window = new MainWindow();
			window.Show();
			window.OpenMRUFile(Write(TestRom.Build()));
			Private.Invoke(window, "locations_Click", null, null);
			Locations locations = Private.Field<Locations>(window, "locations");
			// 13 differs from the header's colour switch byte (3), so the Locations editor holds
			// an unsaved edit.
			Private.Field<NumericUpDown>(locations, "spriteColorSwitch").Value = 13;
			asked = Dialogs.Answer(window.Close, DialogResult.Cancel);
			Assert.Contains("Locations have not been saved", asked.Single());
			Assert.False(window.IsDisposed || locations.IsDisposed);
			// Yes writes its edits, so the main window's question follows.
			Assert.Contains("changed", Dialogs.Answer(window.Close, DialogResult.Yes, DialogResult.No).Last());
			Assert.True(window.IsDisposed);
		}

		[Fact]
		public void ABlockRewrittenSmallerKeepsItsRoomForTheNextWrite()
		{
			TestRom.Open();
			byte[] noise = new byte[64];
			new Random(1).NextBytes(noise);
			int start = 0x2F0000;
			// The seeded noise is the same on every run and compresses poorly, so its block needs
			// more room than the zeros written next; 80 bytes are given.
			Model.Compress(noise, Model.ROM, true, start, start + 80, noise.Length, "test block");
			// The room passed here is only the block's current size.
			Model.Compress(new byte[64], Model.ROM, true, start, start + Comp.BlockSize(Model.ROM, start), 64, "test block");
			// The block fills its room, so it is there again when the file is opened anew.
			Assert.Equal(80, Comp.BlockSize(Model.ROM, start));
			Assert.Equal(new byte[64], Comp.DecompressSD3_TILESETS(Model.ROM, start));
			// An undo puts the noise back: it must fit the room the block had, not just the smaller block.
			List<string> shown = Dialogs.Answer(() => Model.Compress(noise, Model.ROM, true, start, start + Comp.BlockSize(Model.ROM, start), 64, "test block"), DialogResult.OK);
			Assert.Empty(shown);
			Assert.Equal(noise, Comp.DecompressSD3_TILESETS(Model.ROM, start));
		}

		[Fact]
		public void HeaderIsStrippedOnReadAndPutBackOnEachSaveAndTheBackupsGoToTheBackupFolder()
		{
			// A 0x200-byte header of 0xAB precedes the image, so the marker sits at 0x200 + 0x1234
			// in the file.
			byte[] file = new byte[0x200 + 0x100000];
			for (int i = 0; i < 0x200; i++)
				file[i] = 0xAB;
			Image("HEADERED").CopyTo(file, 0x200);
			string path = Write(file);
			// The trailing slash is kept so the folder is given as a directory path.
			string backups = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(backups);
			MAPJESTER.Properties.Settings settings = MAPJESTER.Properties.Settings.Default;
			settings.BackupROMDirectory = backups;
			settings.CreateBackupROM = settings.CreateBackupROMSave = true;
			try
			{
				using (MainWindow window = new MainWindow())
				{
					Assert.Empty(Dialogs.Answer(() => window.OpenMRUFile(path)));
					Assert.True(Model.HeaderPresent());
					Assert.Equal(0x100000, Model.ROM.Length);
					Assert.Equal(0x56, Model.ROM[0x1234]);
					Assert.Equal("HEADERED", Model.GetRomName().Trim());

					// Two saves are made, yet only one "open" backup must exist, while each save
					// may leave a "save" backup.
					Assert.Empty(Dialogs.Answer(() => { Model.WriteRom(); Model.WriteRom(); }));
					Assert.Equal(file, File.ReadAllBytes(Directory.GetFiles(backups, Path.GetFileName(path) + " (open @ *).bak").Single()));
					byte[] saved = File.ReadAllBytes(path);
					Assert.Equal(file.Length, saved.Length);
					Assert.Equal(saved, File.ReadAllBytes(Directory.GetFiles(backups, Path.GetFileName(path) + " (save @ *).bak").First()));
					Assert.Equal(0xAB, saved[0x1FF]);
					Assert.Equal(0x56, saved[0x200 + 0x1234]);
					// After the save the image is headerless again, so offsets stay image offsets.
					Assert.Equal(0x100000, Model.ROM.Length);
					Assert.Equal(0x56, Model.ROM[0x1234]);
					// So it is after a save that fails.
					Model.FileName = path + "/none.smc";
					Assert.Single(Dialogs.Answer(() => Model.WriteRom(), DialogResult.OK));
					Assert.Equal(0x100000, Model.ROM.Length);
				}
			}
			finally
			{
				// The settings object is shared, so backups are switched off again even when an
				// assertion fails.
				settings.CreateBackupROM = settings.CreateBackupROMSave = false;
				settings.BackupROMDirectory = "";
			}
		}

		[Fact]
		public void ClearModelMakesTheNextReadSeeTheNewImage()
		{
			TestRom.Open();
			Assert.Equal(TestRom.Colour(TestRom.PaletteSet0, 1, 1), Model.PaletteSets[TestRom.PaletteSet0].Palettes[1][1]);
			Assert.Equal(TestRom.PaletteSet0, Model.Locations[0].PaletteSetIndex);

			byte[] image = TestRom.Build();
			// Palette 1, colour 1 of set 16 lies at 0xD0000 + set*256 + 32 + 2; 0x7FFF is white,
			// and each 5-bit channel 31 shifted left by 3 gives 248.
			Bits.SetShort(image, 0xD0000 + TestRom.PaletteSet0 * 256 + 32 + 2, 0x7FFF);
			// Byte 3 of location 0's header is its palette set index.
			image[0xB73DC + 3] = TestRom.PaletteSet1;
			using (MainWindow window = new MainWindow())
				window.OpenMRUFile(Write(image));
			// Seeing the new colour and set shows that data read from the first image was not
			// kept.
			Assert.Equal(System.Drawing.Color.FromArgb(248, 248, 248).ToArgb(), Model.PaletteSets[TestRom.PaletteSet0].Palettes[1][1]);
			Assert.Equal(TestRom.PaletteSet1, Model.Locations[0].PaletteSetIndex);
		}

		[Fact]
		public void HistoryKeepsAtMost256Lines()
		{
			StringBuilder lines = new StringBuilder();
			// 300 lines are set, so 44 must be dropped; kept[255] being "file255" shows the first
			// 256 are the ones kept.
			for (int i = 0; i < 300; i++)
				lines.Append("file" + i + "\r\n");
			Model.History = lines.ToString();
			string[] kept = Model.History.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(256, kept.Length);
			Assert.Equal("file255", kept[255]);
		}
	}
}
