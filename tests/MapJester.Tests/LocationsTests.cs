/*
 * Drives the Locations form on TestRom's image through its own controls, which it reaches by field
 * name through Private. Setting a control fires the form's handlers, so the tests check what
 * reaches the model objects and, after Model.WriteRom, what reaches the file. Most tests open the
 * image with TestRom.Open; the first builds a file and goes through the main window's menu.
 * Dialogs.Answer closes the questions the form asks on reset and on close; whether edits are saved
 * depends on the answer to the close question. Shared objects such as ExitPack and
 * Model.Destinations are also checked for identity, not just values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MAPJESTER;
using Xunit;

namespace MapJester.Tests
{
	/// <summary>
	/// The Locations form on TestRom's image, driven through its own controls and handlers.
	/// </summary>
	public class LocationsTests
	{
		/// <summary>
		/// Reads a property of Locations by name, whether it is public or not.
		/// </summary>
		private static object Property(object form, string name)
		{
			return typeof(Locations).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form);
		}

		/// <summary>
		/// Loads a fresh image into Model and shows a new form; the path lets tests read the saved
		/// file.
		/// </summary>
		private static Locations Open(out string path)
		{
			path = TestRom.Open();
			Locations form = new Locations();
			form.Show();
			return form;
		}

		private static decimal Value(Locations form, string name)
		{
			return Private.Field<NumericUpDown>(form, name).Value;
		}

		/// <summary>
		/// NumericUpDown raises ValueChanged only when the value actually changes, so setting the
		/// value it already has runs no handler.
		/// </summary>
		private static void Set(Locations form, string name, int value)
		{
			Private.Field<NumericUpDown>(form, name).Value = value;
		}

		/// <summary>
		/// The tabs show location 0's or location 1's header, NPC map and exit pack.
		/// </summary>
		private static void AssertShows(Locations form, int n)
		{
			Assert.Equal(n, Value(form, "locationNum"));
			Assert.Equal(Lists.Numerize(Lists.LocationNames, n, 4), Private.Field<ToolStripComboBox>(form, "locationName").Text);
			// The pointer box shows the pack's offset less 0xB0000.
			Assert.Equal((n == 0 ? TestRom.TilemapPack0 : TestRom.TilemapPack1) - 0xB0000, Value(form, "tilemapPackPTR"));
			Assert.Equal(n == 0 ? TestRom.Width0 : TestRom.Width1, Value(form, "tilemapWidth"));
			Assert.Equal(n == 0 ? TestRom.PaletteSet0 : TestRom.PaletteSet1, Value(form, "mapPaletteSetNum"));
			Assert.Equal(n == 0 ? TestRom.ColorSwitch0 : TestRom.ColorSwitch1, Value(form, "spriteColorSwitch"));
			Assert.Equal(n == 1, Private.Field<CheckedListBox>(form, "byte5Bits").GetItemChecked(6));
			Assert.Equal(n == 1, Private.Field<CheckBox>(form, "npcMonster").Checked);
			Assert.Equal(n == 0 ? 0x1234 : 0x42, Value(form, "npcScript"));
			// Location 0 has three exits and location 1 has one.
			Assert.Equal(n == 0 ? 3 : 1, Private.Field<ListBox>(form, "exitsListBox").Items.Count);
			Assert.Equal(n == 0 ? TestRom.Entrance0 : TestRom.Entrance1, Value(form, "exitsEnterEvent"));
		}

		[Fact]
		public void EditorsLocationsOpensOnLocationZero()
		{
			// A file of its own is opened through the main window rather than TestRom.Open.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".smc");
			File.WriteAllBytes(path, TestRom.Build());
			using (MainWindow window = new MainWindow())
			{
				window.OpenMRUFile(path);
				((ToolStripMenuItem)window.MainMenuStrip.Items[1]).DropDownItems[0].PerformClick();
				// Takes the last open Locations form, the one the menu click opened.
				Locations form = Application.OpenForms.OfType<Locations>().Last();
				AssertShows(form, 0);
				Assert.False(form.Modified);
				form.Close();
			}
		}

		[Fact]
		public void MovingByNumberNameOrSearchShowsTheLocation()
		{
			Locations form = Open(out string path);
			Set(form, "locationNum", 1);
			AssertShows(form, 1);

			// Returning to 0 between routes makes each one an actual change.
			Set(form, "locationNum", 0);
			Private.Field<ToolStripComboBox>(form, "locationName").SelectedIndex = 1;
			AssertShows(form, 1);

			Set(form, "locationNum", 0);
			// The lower-case query matches "Debug Room 1", so the search ignores case.
			Private.Field<TextBox>(form, "searchBox").Text = "debug room 1";
			ListBox results = Private.Field<ListBox>(form, "searchResults");
			Assert.True(Private.Field<Form>(form, "searchWindow").Visible);
			Assert.All(results.Items.Cast<string>(), name => Assert.Contains("Debug Room 1", name));
			results.SelectedItem = Lists.Numerize(Lists.LocationNames, 1, 4);
			AssertShows(form, 1);
			Assert.False(form.Modified);
			form.Close();
		}

		[Theory]
		[InlineData(DialogResult.Yes)]
		[InlineData(DialogResult.No)]
		public void TabEditsReachTheObjectsAndAreSavedOnYesOnly(DialogResult answer)
		{
			Locations form = Open(out string path);
			Location location = Model.Locations[0];
			Set(form, "tilemapWidth", 7);
			Set(form, "spriteColorSwitch", 9);
			Private.Field<CheckedListBox>(form, "byte5Bits").SetItemChecked(1, true);
			Set(form, "tilemodX", 3);
			Set(form, "npcScript", 0x4321);
			Set(form, "npcX0", 7);
			// Exit 0 is selected first so the exit fields edit it; the destination fields change
			// the shared Model.Destinations[5].
			Private.Field<ListBox>(form, "exitsListBox").SelectedIndex = 0;
			Set(form, "exitsEnterEvent", 0x456);
			Set(form, "exitsDestX", 20);
			Assert.True(form.Modified);
			Assert.Equal(7, location.TilemapPack.MapWidth);
			Assert.Equal(9, location.SpriteColorSwitch);
			Assert.True(location.B5b1);
			Assert.Equal(3, location.TilemapPack.L1_mods[0].X);
			Assert.Equal(0x4321, location.NPCMap.Npcs[0].Script);
			Assert.Equal(7, location.NPCMap.Npcs[0].X[0]);
			Assert.Equal(0x456, form.ExitPack.Entrance);
			Assert.Equal(20, Model.Destinations[5].DstX);

			// Closing asks one question, and the answer decides whether edits are written into
			// Model.ROM.
			Assert.Single(Dialogs.Answer(form.Close, answer));
			// WriteRom saves Model.ROM either way, so with No the file must still hold the built
			// bytes.
			Model.WriteRom();
			byte[] saved = File.ReadAllBytes(path);
			byte[] rom = TestRom.Build();
			bool yes = answer == DialogResult.Yes;
			// X fields keep 6 bits and the entrance keeps 12, hence the masks; byte5Bits item 1 is
			// the bit of value 2.
			Assert.Equal(yes ? 7 : TestRom.Width0, saved[TestRom.TilemapPack0 + 6]);
			Assert.Equal(yes ? 9 : TestRom.ColorSwitch0, saved[0xB73DC + 4]);
			Assert.Equal(yes ? TestRom.Flags0 | 2 : TestRom.Flags0, saved[0xB73DC + 5]);
			Assert.Equal(yes ? 3 : 2, saved[TestRom.Tilemod + 2] & 0x3F);
			Assert.Equal(yes ? 0x4321 : 0x1234, Bits.GetShort(saved, TestRom.NPCMap0 + 4));
			Assert.Equal(yes ? 7 : 5, saved[TestRom.NPCMap0 + 6] & 0x3F);
			Assert.Equal(yes ? 0x456 : TestRom.Entrance0, Bits.GetShort(saved, TestRom.ExitPack0) & 0xFFF);
			Assert.Equal(yes ? 20 : TestRom.Destination5[1], saved[0xB49DC + 5 * 4] & 0x3F);
			if (!yes)
			{
				for (int i = 0xFFDC; i < 0xFFE0; i++)
					saved[i] = rom[i]; // the checksum words Save writes
				// Apart from the checksum words, answering No leaves the file exactly as built.
				Assert.Equal(rom, saved);
				// The NPC map read afresh shows the ROM's values again.
				form = new Locations();
				form.Show();
				AssertShows(form, 0);
				Assert.Equal(5, Value(form, "npcX0"));
				form.Close();
			}
		}

		[Fact]
		public void ResetBringsBackWhatTheRomHolds()
		{
			Locations form = Open(out string path);
			Set(form, "locationNum", 1);
			CheckBox monster = Private.Field<CheckBox>(form, "npcMonster");
			// Clicks a reset item and answers Yes to its question.
			Action<string> reset = name => Dialogs.Answer(Private.Field<ToolStripMenuItem>(form, name).PerformClick, DialogResult.Yes);
			Set(form, "tilemapWidth", 6);
			monster.Checked = false;
			// Unchecking the box changes the model at once and relabels the type as Sprite.
			Assert.False(Model.Locations[1].NPCMap.Monster);
			Assert.Equal("Sprite", Private.Field<Label>(form, "labelNpcType").Text);
			reset("resetNPCMapToolStripMenuItem");
			Assert.True(Model.Locations[1].NPCMap.Monster);
			Assert.True(monster.Checked);
			// A reset puts the fresh object in Model's list, so rebuilding the location keeps it.
			reset("resetTilemapPackToolStripMenuItem");
			reset("resetLocationDataToolStripMenuItem");
			AssertShows(form, 1);

			// Reset all components brings back the tilemap pack and the NPC map too.
			Set(form, "tilemapWidth", 6);
			monster.Checked = false;
			reset("resetAllComponentsToolStripMenuItem");
			Set(form, "locationNum", 0);
			Set(form, "locationNum", 1);
			AssertShows(form, 1);
			// It drops a drawn tile rather than writing it into the ROM.
			byte[] block = Bits.GetBytes(Model.ROM, TestRom.L1Tilemap1, 64);
			((LocationTilemap)Private.Field(form, "tilemap")).SetTileNum(1, 0, 4 * 16, 3 * 16);
			reset("resetAllComponentsToolStripMenuItem");
			Assert.Equal(4, ((LocationTilemap)Private.Field(form, "tilemap")).GetTileNum(0, 4 * 16, 3 * 16));
			Assert.Equal(block, Bits.GetBytes(Model.ROM, TestRom.L1Tilemap1, 64));

			// Location 1 uses tileset pack 0, whose graphics pack pointer is read again.
			Model.TilesetPacks[0].GraphicsPack_pointer = 0x1234;
			Dialogs.Answer(Private.Field<ToolStripMenuItem>(form, "resetGraphicsPackToolStripMenuItem").PerformClick, DialogResult.Yes);
			Assert.Equal(TestRom.GraphicsPack - 0xC0000, Model.TilesetPacks[0].GraphicsPack_pointer);
			// The form's graphics pack is Model's own object, not a copy.
			Assert.Same(Model.GraphicsPacks[0], Property(form, "graphicsPack"));
			Dialogs.Answer(form.Close, DialogResult.Yes);
			Model.WriteRom();
			byte[] saved = File.ReadAllBytes(path);
			// The values the resets brought back are the ones written to the file.
			Assert.Equal(TestRom.Width1, saved[TestRom.TilemapPack1 + 6]);
			Assert.Equal(TestRom.Monster1, Bits.GetBytes(saved, TestRom.NPCMap1, TestRom.Monster1.Length));
		}

		[Fact]
		public void APackPointerWhereNoPackStartsIsPutBackAndTheMapStillDraws()
		{
			Locations form = Open(out string path);
			Set(form, "locationNum", 1);
			Set(form, "spriteColorSwitch", 9);
			// The map is repainted while the message is up, the pack still null.
			Private.Field<ToolStripButton>(form, "openTilemap").PerformClick();
			PictureBox picture = Private.Field<PictureBox>(form, "picture");
			picture.Invalidate();
			// The paint queued by Invalidate runs while the message box pumps messages, with the
			// pack still unset; adding 1 to the pointer points where no pack starts.
			List<string> shown = Dialogs.Answer(() => Set(form, "tilemapPackPTR", TestRom.TilemapPack1 - 0xB0000 + 1), DialogResult.OK);
			Assert.Contains("Couldn't change tilemap pack pointer", shown.Single());
			Assert.Equal(TestRom.TilemapPack1 - 0xB0000, Value(form, "tilemapPackPTR"));
			bool painted = false;
			picture.Paint += delegate { painted = true; };
			// Refresh paints at once, so painted proves the paint handler ran to the end.
			picture.Refresh();
			Assert.True(painted);
			Dialogs.Answer(form.Close, DialogResult.Yes);
			Model.WriteRom();
			// The colour switch edit on location 1 survives the refused pointer change and is
			// saved.
			Assert.Equal(9, File.ReadAllBytes(path)[0xB73DC + 10 + 4]);
		}

		[Fact]
		public void ExportWritesTheArraysAndGraphicSetsFolders()
		{
			Locations form = Open(out string path);
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// Exports go under this empty temp folder through the base form's lastDirectory field.
			typeof(NewForm).GetField("lastDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, dir);
			ToolStripMenuItem arrays = Private.Field<ToolStripMenuItem>(form, "arraysToolStripMenuItem");
			ToolStripMenuItem graphicSets = Private.Field<ToolStripMenuItem>(form, "graphicSetsToolStripMenuItem");

			Dialogs.Answer(arrays.PerformClick, DialogResult.Cancel);
			Dialogs.Answer(graphicSets.PerformClick, DialogResult.Cancel);
			Assert.Empty(Directory.GetFileSystemEntries(dir));
			// Cancel writes nothing, neither in the folder nor beside the image.
			Assert.False(Directory.Exists(path + " - Arrays") || Directory.Exists(path + " - Graphic Sets"));

			Dialogs.Answer(arrays.PerformClick, DialogResult.OK);
			Dialogs.Answer(graphicSets.PerformClick, DialogResult.OK);
			string exported = Path.Combine(dir, Path.GetFileName(path) + " - Arrays");
			Assert.Equal(Comp.DecompressSD3_TILESETS(Model.ROM, TestRom.L2Tileset), File.ReadAllBytes(exported + "/Tile Sets/tileset.CD8C00.bin"));
			Assert.Equal(Comp.DecompressSD3_SOLIDITY(Model.ROM, TestRom.L1Solidity), File.ReadAllBytes(exported + "/Solidity Sets/soliditySet.0C2000.bin"));
			Assert.Equal(Comp.DecompressSD3_TILEMAPS(Model.ROM, TestRom.L1Tilemap1), File.ReadAllBytes(exported + "/Tile Maps/tilemap.DE0800.bin"));
			byte[] graphics = Comp.DecompressSD3_GRAPHICS(Model.ROM, 1);
			// Graphic set 1 is written by both exports, identically.
			Assert.Equal(graphics, File.ReadAllBytes(exported + "/Graphic Sets/graphicSet.CD9200.bin"));
			exported = Path.Combine(dir, Path.GetFileName(path) + " - Graphic Sets");
			Assert.Equal(graphics, File.ReadAllBytes(exported + "/graphicSet.CD9200.bin"));
			form.Close();
		}

		[Fact]
		public void NPCRecordEditsReadBackFromTheRomAsMade()
		{
			Locations form = Open(out string path);
			Set(form, "locationNum", 1);
			// The monster's second slot is turned off: the record and the list end after its first.
			Private.Field<CheckBox>(form, "npcActive1").Checked = false;
			Dialogs.Answer(form.Close, DialogResult.Yes);
			// A new NPCMap reads straight from Model.ROM, so it shows what closing with Yes wrote.
			NPC npc = new NPCMap(TestRom.NPCMap1).Npcs.Single();
			Assert.Equal(new[] { true, false, false }, npc.Active);

			// Then it is made a plain NPC, and reads back as one.
			form = new Locations();
			form.Show();
			Set(form, "locationNum", 1);
			Private.Field<CheckBox>(form, "npcMonster").Checked = false;
			Dialogs.Answer(form.Close, DialogResult.Yes);
			npc = new NPCMap(TestRom.NPCMap1).Npcs.Single();
			Assert.False(npc.Monster);
			Assert.Equal(10, npc.X[0]);

			// After a removal the map's properties edit the record now selected.
			NPCMap npcMap = Model.Locations[0].NPCMap;
			npcMap.New(1, new System.Drawing.Point(1, 2));
			npcMap.CurrentNPC = 1;
			// Removing record 1 leaves record 0, which Script then edits.
			npcMap.Remove();
			npcMap.Script = 0x55;
			Assert.Equal(0x55, npcMap.Npcs.Single().Script);
		}

		[Fact]
		public void ExitEditsSurviveMovingAwayAndBack()
		{
			Locations form = Open(out string path);
			// Location 2 uses location 0's exit pack, so both show one object.
			Set(form, "locationNum", 2);
			Set(form, "locationNum", 0);
			Private.Field<ListBox>(form, "exitsListBox").SelectedIndex = 1;
			Set(form, "exitFunction", 4);
			ExitPack exitPack = form.ExitPack;
			Set(form, "locationNum", 1);
			Assert.NotSame(exitPack, form.ExitPack);
			Set(form, "locationNum", 0);
			// The form keeps one ExitPack object per pack and reuses it when the location is shown
			// again.
			Assert.Same(exitPack, form.ExitPack);
			Assert.Equal(4, exitPack.Exits[1].Function);
			Private.Field<ListBox>(form, "exitsListBox").SelectedIndex = 1;
			Assert.Equal(4, Value(form, "exitFunction"));
			Dialogs.Answer(form.Close, DialogResult.Yes);
			// The function sits in bits 3 to 5 of byte 5 of the exit pack, so shifting by 3 and
			// masking with 7 gives 4.
			Assert.Equal(4, Model.ROM[TestRom.ExitPack0 + 5] >> 3 & 7);
		}
	}
}
