/*
 * Holds the loaded ROM image and the objects built from it as shared static state for the editor.
 * ReadRom loads the file and can write a timestamped backup. It strips a 512-byte header when the
 * file length shows one is present, then hands the bytes to a HexEditor. WriteRom recomputes the
 * checksum on the headerless image, puts the header back for the write, then strips it again. Data
 * properties build their objects on first read and cache them, so rom must already be loaded and
 * headerless. ClearModel drops rom and these caches so later reads rebuild from a newly loaded
 * image.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;

namespace MAPJESTER {
	public static class Model {

		#region Fields

		private static Program program;

		/// <summary>
		/// The ROM image without any header; every fixed offset used below indexes into this array.
		/// </summary>
		private static byte[] rom;
		public static Program Program { get { return program; } set { program = value; } }
		public static byte[] ROM { get { return rom; } set { rom = value; } }

		private static HexEditor hexEditor;
		public static HexEditor HexEditor { get { return hexEditor; } set { hexEditor = value; } }

		/// <summary>
		/// Default settings instance that backs History; ReadRom and WriteRom read backup options
		/// from the same Default object directly.
		/// </summary>
		private static Properties.Settings settings = MAPJESTER.Properties.Settings.Default;

		/// <summary>
		/// File length at load, minus 512 once RemoveHeader strips a header; bit 0x200 of this
		/// value is what marks a header as present.
		/// </summary>
		private static int romLength = 0;
		/// <summary>
		/// The 512 stripped header bytes, or null when the file had none; AddHeader puts them back
		/// before writing.
		/// </summary>
		private static byte[] header;

		public static string History {
			get {
				return settings.History;
			}
			set {
				// Keeps at most the first 256 lines and ends each kept line with "\r\n", so "a\nb"
				// is stored as "a\r\nb\r\n".
				StringReader reader = new StringReader(value);
				string newValue = "";
				string s;
				int j = 0;
				while(j < 256 && (s = reader.ReadLine()) != null) {
					newValue = newValue + s + "\r\n";
					j++;
				}
				settings.History = newValue;
			}
		}
		private static string fileName;

		/// <summary>
		/// Scratch value shared by RomChecksum, RomChecksumBin and SetRomChecksum; each one
		/// overwrites it.
		/// </summary>
		private static long checkSum = 0;

		private static bool locked = false;
		public static bool Locked {
			get {
				return locked;
			}
			set {
				locked = value;
			}
		}

		private static bool published = false;
		public static bool Published {
			get {
				return published;
			}
			set {
				published = value;
			}
		}
		
		private static byte[] romHash;
		public static byte[] ROMHash {
			get {
				return romHash;
			}
			set {
				romHash = value;
			}
		}

		private static byte[] wmTilemap;
		private static byte[] hlTilemap;
		private static byte[] wmGraphicSet;
		private static byte[] wmAnimatedGraphics;
		private static byte[] hlAnimatedGraphics;

		private static PaletteSet wmPaletteSet;
		private static PaletteSet hlPaletteSet;

		private static SoliditySet wmSolidity;
		private static SoliditySet hlSolidity;

		private static Destination[] wmDestinations;
		private static Location[] locations;
		private static PaletteSet[] paletteSets;
		private static PrioritySet[] prioritySets;
		private static List<NPCMap> npcMaps;
		private static List<GraphicsPack> graphicsPacks;
		private static TilesetPack[] tilesetPacks;
		private static List<TilemapPack> tilemapPacks;
		private static Destination[] destinations;

		public static byte[] WMGraphicSet {
			get {
				if(wmGraphicSet == null) {
					wmGraphicSet = Comp.DecompressSD3_WMGRAPHICSET(rom, 0x290004);
				}
				return wmGraphicSet;
			}
			set {
				wmGraphicSet = value;
			}
		}

		public static byte[] WMAnimatedGraphics {
			get {
				if(wmAnimatedGraphics == null) {
					// The 16-bit value at 0x290002 is an offset relative to 0x290000, so a value
					// of 0x0100 makes the data start at 0x290100.
					int offset = 0x290002;
					int relativeOffset = Bits.GetShort(rom, offset);
					int fixed_offset = 0x290000 + relativeOffset;
					wmAnimatedGraphics = Comp.DecompressSD3_WMGRAPHICSET(rom, fixed_offset);
				}
				return wmAnimatedGraphics;
			}
			set {
				wmAnimatedGraphics = value;
			}
		}

		public static byte[] HLAnimatedGraphics {
			get {
				if(hlAnimatedGraphics == null) {
					// Reads its relative offset at the base 0x290000 itself, the entry just before
					// the WM animated graphics one.
					int offset = 0x290000;
					int relativeOffset = Bits.GetShort(rom, offset);
					int fixed_offset = offset + relativeOffset;
					hlAnimatedGraphics = Comp.DecompressSD3_WMGRAPHICSET(rom, fixed_offset);
				}
				return hlAnimatedGraphics;
			}
			set {
				hlAnimatedGraphics = value;
			}
		}

		public static byte[] WMTilemap {
			get {
				if(wmTilemap == null) {
					// 256 rows of 256 bytes fill exactly 0x10000 bytes. Only the first 256 bytes
					// of each decompressed chunk are kept.
					wmTilemap = new byte[0x10000];
					int wmTilemapOffset = 0x280000;
					int offset = 0;
					for(int i = 0; i < 256; i++) {
						// The pointer table starts at 0x280000 with two bytes per row, and each
						// pointer is relative to that base; row 3 reads its pointer at 0x280006
						// and fills bytes 768 to 1023.
						offset = Bits.GetShort(rom, i * 2 + wmTilemapOffset) + wmTilemapOffset;
						byte[] decomp = Comp.DecompressSD3_WMTILEMAP(rom, offset);
						Buffer.BlockCopy(decomp, 0, wmTilemap, i * 256, 256);
					}
				}
				return wmTilemap;
			}
			set {
				wmTilemap = value;
			}
		}

		public static byte[] HLTilemap {
			get {
				if(hlTilemap == null) {
					hlTilemap = new byte[0x10000];
					int hlTilemapOffset = 0x280000;
					int offset = 0;
					for(int i = 0; i < 256; i++) {
						// Its pointer table sits at 0x280200, just past the 256 two-byte WM
						// entries, but its pointers are still added to the 0x280000 base.
						offset = Bits.GetShort(rom, i * 2 + 0x280200) + hlTilemapOffset;
						byte[] decomp = Comp.DecompressSD3_WMTILEMAP(rom, offset);
						Buffer.BlockCopy(decomp, 0, hlTilemap, i * 256, 256);
					}
				}
				return hlTilemap;
			}
			set {
				hlTilemap = value;
			}
		}

		public static PaletteSet WMPaletteSet {
			get {
				if(wmPaletteSet == null) {
					wmPaletteSet = new PaletteSet(rom, 0, 0x296080, 16, 16, 32);
				}
				return wmPaletteSet;
			}
			set {
				wmPaletteSet = value;
			}
		}

		public static PaletteSet HLPaletteSet {
			get {
				if(hlPaletteSet == null) {
					hlPaletteSet = new PaletteSet(rom, 0, 0x296380, 16, 16, 32);
				}
				return hlPaletteSet;
			}
			set {
				hlPaletteSet = value;
			}
		}

		public static SoliditySet WMSolidity {
			get {
				if(wmSolidity == null) {
					wmSolidity = new SoliditySet(0);
				}
				return wmSolidity;
			}
			set {
				wmSolidity = value;
			}
		}

		public static SoliditySet HLSolidity {
			get {
				if(hlSolidity == null) {
					hlSolidity = new SoliditySet(1);
				}
				return hlSolidity;
			}
			set {
				hlSolidity = value;
			}
		}

		public static Destination[] WMZones {
			get {
				if(wmDestinations == null) {
					wmDestinations = new Destination[256];
					for(int i = 0; i < wmDestinations.Length; i++) {
						wmDestinations[i] = new Destination(i, 0x29F400);
					}
				}
				return wmDestinations;
			}
			set {
				wmDestinations = value;
			}
		}

		public static Location[] Locations {
			get {
				if(locations == null) {
					// 0x045A, that is 1114, locations, each built from its index alone.
					locations = new Location[0x045A];
					for(int i = 0; i < locations.Length; i++) {
						locations[i] = new Location(i);
					}
				}
				return locations;
			}
			set {
				locations = value;
			}
		}

		public static PaletteSet[] PaletteSets {
			get {
				if(paletteSets == null) {
					paletteSets = new PaletteSet[128];
					for(int i = 0; i < paletteSets.Length; i++) {
						// All 128 sets read from the table at 0xD0000, selected by index i.
						paletteSets[i] = new PaletteSet(rom, i, 0xD0000, 8, 16, 32);
					}
				}
				return paletteSets;
			}
			set {
				paletteSets = value;
			}
		}

		public static PrioritySet[] PrioritySets {
			get {
				if(prioritySets == null) {
					prioritySets = new PrioritySet[20];
					for(int i = 0; i < prioritySets.Length; i++) {
						prioritySets[i] = new PrioritySet(i);
					}
				}
				return prioritySets;
			}
			set {
				prioritySets = value;
			}
		}

		public static List<NPCMap> NPCMaps {
			get {
				if(npcMaps == null) {
					npcMaps = new List<NPCMap>();
					int i = 0xC6162;
					// NPCMap advances i through the ref parameter, and entries are read back to
					// back until i reaches 0xCE20E.
					while(i < 0xCE20E) {
						npcMaps.Add(new NPCMap(ref i));
					}
				}
				return npcMaps;
			}
			set {
				npcMaps = value;
			}
		}

		/// <summary>
		/// Linear search of NPCMaps, which loads the list on first use; returns the first map whose
		/// Offset equals offset, or null when none does.
		/// </summary>
		public static NPCMap GetNPCMap(int offset) {
			foreach(NPCMap map in Model.NPCMaps) {
				if(map.Offset == offset) {
					return map;
				}
			}
			return null;
		}

		public static List<GraphicsPack> GraphicsPacks {
			get {
				if(graphicsPacks == null) {
					graphicsPacks = new List<GraphicsPack>();
					int i = 0xC1000;
					// Same ref-driven walk as NPCMaps, covering 0xC1000 up to 0xC189A.
					while(i < 0xC189A) {
						graphicsPacks.Add(new GraphicsPack(ref i));
					}
				}
				return graphicsPacks;
			}
			set {
				graphicsPacks = value;
			}
		}

		public static GraphicsPack GetGraphicsPack(int offset) {
			foreach(GraphicsPack graphics in Model.GraphicsPacks) {
				if(graphics.Offset == offset) {
					return graphics;
				}
			}
			return null;
		}

		public static TilesetPack[] TilesetPacks {
			get {
				if(tilesetPacks == null) {
					tilesetPacks = new TilesetPack[107];
					for(int i = 0; i < tilesetPacks.Length; i++) {
						tilesetPacks[i] = new TilesetPack(i);
					}
				}
				return tilesetPacks;
			}
			set {
				tilesetPacks = value;
			}
		}

		public static List<TilemapPack> TilemapPacks {
			get {
				if(tilemapPacks == null) {
					tilemapPacks = new List<TilemapPack>();
					int i = 0xB0B0A;
					// Each pack's Size moves i to the next pack. The range ends at 0xB49DC, where
					// the Destinations table begins.
					while(i < 0xB49DC) {
						TilemapPack tilemapPack = new TilemapPack(i);
						tilemapPacks.Add(tilemapPack);
						i += tilemapPack.Size;
					}
				}
				return tilemapPacks;
			}
			set {
				tilemapPacks = value;
			}
		}

		/// <summary>
		/// Returns the first pack whose Offset matches, or null, loading the list first if needed.
		/// </summary>
		public static TilemapPack GetTilemapPack(int offset) {
			foreach(TilemapPack tilemapPack in TilemapPacks) {
				if(tilemapPack.Offset == offset) {
					return tilemapPack;
				}
			}
			return null;
		}

		public static Destination[] Destinations {
			get {
				if(destinations == null) {
					// 0x0A80, that is 2688, entries indexed from 0xB49DC; WMZones uses the same
					// Destination type with base 0x29F400 and 256 entries.
					destinations = new Destination[0x0A80];
					for(int i = 0; i < destinations.Length; i++) {
						destinations[i] = new Destination(i, 0xB49DC);
					}
				}
				return destinations;
			}
			set {
				destinations = value;
			}
		}

		#endregion
		
		#region Methods
		
		/// <summary>
		/// Reports false only while Locked is set; the ROM bytes are not examined.
		/// </summary>
		public static bool VerifyRom() {
			if(locked) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// Adds every byte into an int and keeps the low 16 bits, stored at 0xFFDE. Unlike
		/// SetRomChecksum, it does not write a complement at 0xFFDC.
		/// </summary>
		public static void CalculateAndSetNewRomChecksum() {
			int checksum = 0;
			for(int i = 0; i < rom.Length; i++) {
				checksum += rom[i];
			}
			checksum &= 0xFFFF;
			Bits.SetShort(rom, 0xFFDE, (ushort)checksum);
		}
		/// <summary>
		/// Stores the MD5 of the current image in romHash for VerifyMD5Checksum to compare against
		/// later; nothing is stored when rom is null.
		/// </summary>
		public static void CreateNewMD5Checksum() {
			MD5 md5 = MD5.Create();
			if(rom != null) {
				romHash = md5.ComputeHash(rom);
			}
		}
		public static string GameCode() {
			Encoding encoding = Encoding.UTF8;
			// Decodes the four bytes at 0xFFB2 of the headerless image.
			return encoding.GetString(Bits.GetBytes(rom, 0xFFB2, 4));
		}
		public static string GetEditorNameWithoutPath() {
			// Text after the last backslash of the executable path.
			int i = (GetEditorPath().LastIndexOf('\\') + 1);
			return GetEditorPath().Substring(i);
		}
		public static string GetEditorPath() {
			return Application.ExecutablePath;
		}
		public static string GetEditorPathWithoutFileName() {
			string s = GetEditorPath();
			return s.Substring(0, s.LastIndexOf('\\') + 1);
		}
		public static string GetFileNameWithoutPath() {
			try {
				// Splits on either separator; a null fileName makes Substring throw, and the catch
				// turns that into null.
				return fileName.Substring((fileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
			} catch {
				return null;
			}
		}
		public static string GetFileNameWithoutPathOrExtension() {
			// Splits only on backslash, and throws ArgumentOutOfRangeException when the name has
			// no '.'.
			string s = fileName.Substring(fileName.LastIndexOf('\\') + 1);
			return s.Substring(0, s.LastIndexOf('.'));
		}
		public static long GetFileSize() {
			return romLength;
		}
		public static string GetPathWithoutFileName() {
			return fileName.Substring(0, fileName.LastIndexOf('\\') + 1);
		}
		public static string GetRomName() {
			Encoding encoding = Encoding.UTF8;
			// Bit 0x200 still set means the header is in rom, so the 21-byte name is read 0x200
			// further in. After RemoveHeader subtracts 512 that bit is clear, and 0xFFC0 is used.
			if((romLength & 0x200) == 0x200) {
				return encoding.GetString(Bits.GetBytes(rom, 0x101C0, 0x15));
			} else {
				return encoding.GetString(Bits.GetBytes(rom, 0xFFC0, 0x15));
			}
		}
		public static bool HeaderPresent() {
			return header != null;
		}
		public static bool ReadRom() {
			try {
				FileInfo fileInfo = new FileInfo(fileName);
				romLength = (int)fileInfo.Length;
				using(BinaryReader binaryReader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read))) {
					// The whole file, header included, is read, so any backup written below is a
					// byte-for-byte copy of the file on disk.
					rom = binaryReader.ReadBytes(romLength);
				}

				if(MAPJESTER.Properties.Settings.Default.CreateBackupROM) {
					DateTime currentTime = DateTime.Now;
					// Appends a suffix with year, month, day, then hour "h", minute "m" and second
					// "s", and the .bak extension.
					string extraTime = " (open @ " + currentTime.Year.ToString("d4") + currentTime.Month.ToString("d2") + currentTime.Day.ToString("d2") + "_" + currentTime.Hour.ToString("d2") + "h" + currentTime.Minute.ToString("d2") + "m" + currentTime.Second.ToString("d2") + "s).bak";

					if(MAPJESTER.Properties.Settings.Default.BackupROMDirectory == "") {
						BinaryWriter binaryWriter = new BinaryWriter(File.Create(fileName + extraTime));
						binaryWriter.Write(rom);
						binaryWriter.Close();
					} else {
						DirectoryInfo directoryInfo = new DirectoryInfo(MAPJESTER.Properties.Settings.Default.BackupROMDirectory);
						if(directoryInfo.Exists) {
							BinaryWriter binaryWriter = new BinaryWriter(File.Create(MAPJESTER.Properties.Settings.Default.BackupROMDirectory + GetFileNameWithoutPath() + extraTime));
							binaryWriter.Write(rom);
							binaryWriter.Close();
						} else {
							MessageBox.Show("Could not create backup ROM.\n\nThe backup ROM directory has been moved, renamed, or no longer exists.", "MAP JESTER", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}
		
				// The header must go before HexEditor gets the array, so the editor and every
				// getter work on the headerless layout.
				RemoveHeader();
				// HexEditor receives the live array and a separate copy made by Bits.Copy.
				hexEditor = new HexEditor(rom, Bits.Copy(rom));
				return true;
			} catch(Exception e) {
				MessageBox.Show("Map Jester was unable to load the rom.\n\n" + e.Message, "MAP JESTER", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// On any failure fileName is replaced, so later path helpers act on that text
				// instead of the old path.
				fileName = "Invalid File";
				return false;
			}
		}
		public static bool RemoveHeader() {
			// Cleared first so a headerless file leaves HeaderPresent false.
			header = null;
			// A length of 0x300200 has bit 0x200 set, giving a 512-byte header and a 0x300000-byte
			// image; a length of 0x300000 is left as is.
			if((romLength & 0x200) != 0x200) {
				return false;
			}
			try {
				romLength -= 512;
				header = Bits.GetBytes(rom, 0, 512);
				rom = Bits.GetBytes(rom, 512, romLength);
				return true;
			} catch {
				MessageBox.Show("Error removing header; please remove manually.");
				return false;
			}
		}
		public static bool AddHeader() {
			if(header == null) {
				return false;
			}
			try {
				// Prepends the saved header and resets romLength to the new length, which sets bit
				// 0x200 again so RemoveHeader can strip it after the write.
				byte[] tempROM = new byte[rom.Length + 512];
				header.CopyTo(tempROM, 0);
				rom.CopyTo(tempROM, 512);
				rom = tempROM;
				romLength = rom.Length;
				return true;
			} catch {
				return false;
			}
		}
		public static string RomChecksum() {
			checkSum = 0;
			for(int i = 0; i < rom.Length; i++) {
				checkSum += rom[i];
			}
			checkSum &= 0xFFFF;
			// Compares the low 16 bits of the byte sum with the value stored at 0xFFDE. The hex
			// has no padding, so a sum of 0x00FF shows as "0xFF (OK)" or "0xFF (FAIL)".
			if((ushort)checkSum == Bits.GetShort(rom, 0xFFDE)) {
				return "0x" + checkSum.ToString("X") + " (OK)";
			} else {
				return "0x" + checkSum.ToString("X") + " (FAIL)";
			}
		}
		public static ushort RomChecksumBin() {
			int checksum1 = 0, checksum2 = 0;
			for(int i = 0; i < rom.Length; i++) {
				if(i < 0x200000) {
					checksum1 += rom[i];
				} else {
					checksum2 += rom[i];
				}
			}
			// + binds tighter than &, so this is (checksum1 + 2 × checksum2) & 0xFFFF. Bytes at
			// 0x200000 and above count twice; in a 3 MiB image the top 1 MiB is summed twice.
			checkSum = checksum1 + checksum2 + checksum2 & 0xFFFF;
			return (ushort)checkSum;
		}
		public static void SetRomChecksum() {
			checkSum = 0;
			for(int i = 0; i < rom.Length; i++) {
				checkSum += rom[i];
			}
			checkSum &= 0xFFFF;
			// Stores the sum at 0xFFDE and its complement at 0xFFDC; a sum of 0x1234 stores 0xEDCB
			// as the complement.
			Bits.SetShort(rom, 0xFFDE, (int)(checkSum & 0xFFFF));
			Bits.SetShort(rom, 0xFFDC, (int)(checkSum ^ 0xFFFF));
		}
		public static string FileName {
			get {
				return fileName;
			}
			set {
				fileName = value;
			}
		}
		public static bool VerifyMD5Checksum() {
			MD5 md5 = MD5.Create();
			byte[] currHash;
			// With no stored hash there is nothing to compare, so it reports a match.
			if(romHash != null) {
				currHash = md5.ComputeHash(rom);
			} else {
				return true;
			}
			// Compares byte by byte over the shorter of the two hashes and fails at the first
			// difference.
			for(int i = 0; i < romHash.Length && i < currHash.Length; i++) {
				if(romHash[i] != currHash[i]) {
					return false;
				}
			}
			return true;
		}
		public static bool WriteRom() {
			try {
				// The checksum is taken before AddHeader, so it covers only the headerless image
				// and 0xFFDE/0xFFDC are the headerless offsets.
				SetRomChecksum();
				// Returns false without change when the file had no header, and the later
				// RemoveHeader then finds bit 0x200 clear and does nothing.
				AddHeader();
				using(BinaryWriter outf = new BinaryWriter(File.Open(fileName, FileMode.Create))) {
					outf.Write(rom);
				}

				if(MAPJESTER.Properties.Settings.Default.CreateBackupROMSave) {
					DateTime currentTime = DateTime.Now;
					string extraTime = " (save @ " + currentTime.Year.ToString("d4") + currentTime.Month.ToString("d2") + currentTime.Day.ToString("d2") + "_" + currentTime.Hour.ToString("d2") + "h" + currentTime.Minute.ToString("d2") + "m" + currentTime.Second.ToString("d2") + "s).bak";
					if(MAPJESTER.Properties.Settings.Default.BackupROMDirectory == "") {
						// The save backup is written after the header is restored, so it matches
						// the file just written.
						BinaryWriter binaryWriter = new BinaryWriter(File.Create(fileName + extraTime));
						binaryWriter.Write(rom);
						binaryWriter.Close();
					} else {
						DirectoryInfo directoryInfo = new DirectoryInfo(MAPJESTER.Properties.Settings.Default.BackupROMDirectory);
						if(directoryInfo.Exists) {
							BinaryWriter binaryWriter = new BinaryWriter(File.Create(MAPJESTER.Properties.Settings.Default.BackupROMDirectory + GetFileNameWithoutPath() + extraTime));
							binaryWriter.Write(rom);
							binaryWriter.Close();
						} else {
							MessageBox.Show("Could not create backup ROM.\n\nThe backup ROM directory has been moved, renamed, or no longer exists.", "MAP JESTER", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					}
				}

				// Stripping the header again puts rom back to the headerless layout every getter
				// assumes, also when the write throws.
				RemoveHeader();
				return true;
			} catch(Exception e) {
				RemoveHeader();
				MessageBox.Show("Map Jester was unable to write to the file.\n\n" + e.Message, "MAP JESTER");
				return false;
			}
		}
		public static void Decompress(byte[][] arrays, int pointerOffset, int offsetStart, string label, int maxSize, int pointerSize, int start, int end, ushort[] orig_sizes) {
		}
		public static int Compress(byte[][] arrays, byte[] dest, bool[] edit, int pointerOffset, int offsetStart, int offsetEnd, string label, int pointerSize, int maxSize, bool tileMaps) {
			return 0;
		}
		/// <summary>
		/// Compresses the first maxSize bytes of array into a block. When edit, the block is
		/// written into dest at offsetStart if it ends by offsetEnd, filling the space up to
		/// offsetEnd, so the next write has the same room; if not, nothing is written and a message
		/// names label. Returns the block's size.
		/// </summary>
		public static int Compress(byte[] array, byte[] dest, bool edit, int offsetStart, int offsetEnd, int maxSize, string label) {
			// Copies only the first maxSize bytes of array into data, and that copy is what gets
			// compressed.
			byte[] data = new byte[maxSize];
			Buffer.BlockCopy(array, 0, data, 0, maxSize);
			// The room between offsetStart and offsetEnd is passed to Comp.Compress along with the
			// data.
			byte[] block = Comp.Compress(data, offsetEnd - offsetStart);
			if(edit) {
				if(offsetStart + block.Length <= offsetEnd) {
					block.CopyTo(dest, offsetStart);
				} else {
					MessageBox.Show("The " + label + " needs " + block.Length + " bytes but only " + (offsetEnd - offsetStart) +
						" are free. It was not saved.", "MAP JESTER", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			return block.Length;
		}

		public static void LoadAll() {
		}

		public static void ClearModel() {
			// Resets the image, header, stored hash and every cached table; fileName, romLength,
			// hexEditor and the Locked and Published flags keep their values.
			rom = null;
			header = null;
			romHash = null;
			wmTilemap = hlTilemap = wmGraphicSet = wmAnimatedGraphics = hlAnimatedGraphics = null;
			wmPaletteSet = hlPaletteSet = null;
			wmSolidity = hlSolidity = null;
			wmDestinations = destinations = null;
			locations = null;
			paletteSets = null;
			prioritySets = null;
			npcMaps = null;
			graphicsPacks = null;
			tilesetPacks = null;
			tilemapPacks = null;
		}
		#endregion
	}
}
