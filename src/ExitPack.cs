using System;
using System.Collections.Generic;
using System.Drawing;

namespace MAPJESTER
{
	/// <summary>
	/// Handles the list of exits for MAPJESTER
	/// </summary>
	[Serializable]
	public class ExitPack
	{
		#region Fields
		private int offset; // a SNES address to the start of the list of exits
		private int count; // the size of the list

		private List<Exit> exits = new List<Exit>();
		private Tilemap tilemap; // a reference to the tilemap
		private SoliditySet soliditySet; // a reference to the soliditySet

		private int currentExit; // the index to the currently selected exit
		private int selectedExit; // the number of selected exit (it just prints the number, it is not for indexing)
		private Exit exit = null; // a reference to the current exit

		private int entrance;
		private int upperBits;

		#endregion

		private byte[] rom
		{
			get { return Model.ROM; }
			set { Model.ROM = value; }
		}

		#region Properties

		/// <summary>
		/// Gets/sets an SNES address that points to the exit pack
		/// </summary>
		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		/// <summary>
		/// Gets/sets the number of exits
		/// </summary>
		public int Count
		{
			get { return count; }
			set { count = value; }
		}

		/// <summary>
		/// Gets/sets the index to the current exit
		/// </summary>
		public int CurrentExit
		{
			get { return currentExit; }
			set
			{
				// An index at or past the end of the list is ignored, and the current exit stays
				// as it was.
				if (exits.Count > value)
				{
					exit = exits[value];
					currentExit = value;
				}
			}
		}

		/// <summary>
		/// Gets the list of all exits
		/// </summary>
		public List<Exit> Exits
		{
			get { return exits; }
		}

		/// <summary>
		/// Gets the current exit
		/// </summary>
		public Exit Exit
		{
			get { return exit; }
		}

		/// <summary>
		/// Gets/sets the exit number for the Exit Editor
		/// </summary>
		public int SelectedExit
		{
			get { return selectedExit; }
			set { selectedExit = value; }
		}

		/// <summary>
		/// Converts a two-byte entrance to a SNES address
		/// </summary>
		public int EntranceOffset
		{
			get
			{
				// The pointer table starts at 0x380000 with two bytes per entrance, and the
				// entrance range picks the bank. For entrance 0x600 the pointer is read at
				// 0x380C00 and 0x3A0000 is added.
				int result = Bits.GetShort(Model.ROM, ((entrance * 2) + 0x380000));
				if (entrance <= 0x5FF)
					return result + 0x390000;
				else if (entrance <= 0x9FF)
					return result + 0x3A0000;
				else if (entrance <= 0xBFF)
					return result + 0x3B0000;
				else
					return result + 0x380000;
			}
		}

		public int Entrance
		{
			get { return entrance; }
			set { entrance = value; }
		}

		public int UpperBits
		{
			get { return upperBits; }
			set { upperBits = value; }
		}

		#region Exit properties

		/// <summary>
		/// These pass through to the current exit, so they throw until CurrentExit has selected
		/// one.
		/// </summary>
		public int Number
		{
			get { return exit.Number; }
			set { exit.Number = value; }
		}
		public int Function
		{
			get { return exit.Function; }
			set { exit.Function = value; }
		}
		public bool ExitField
		{
			get { return exit.ExitField; }
			set { exit.ExitField = value; }
		}
		public bool D15
		{
			get { return exit.D15; }
			set { exit.D15 = value; }
		}

		public int Destination
		{
			get { return exit.Destination; }
			set { exit.Destination = value; }
		}

		public byte DstX
		{
			get { return exit.DstX; }
			set { exit.DstX = value; }
		}

		public byte DstY
		{
			get { return exit.DstY; }
			set { exit.DstY = value; }
		}

		public byte DstF
		{
			get { return exit.DstF; }
			set { exit.DstF = value; }
		}

		#endregion
		#endregion

		public ExitPack(int offset, Tilemap tilemap, SoliditySet soliditySet)
		{
			this.offset = offset;
			this.tilemap = tilemap;
			this.soliditySet = soliditySet;
			Disassemble();
		}

		public ExitPack()
		{

		}

		/// <summary>
		/// The layout is a two-byte header, then one two-byte word per exit tile, in scan order
		/// over tilemap 0 and then tilemap 1. Tile positions are not stored, so only the list order
		/// ties each word to its tile.
		/// </summary>
		private void Disassemble()
		{
			int exit_offset = offset;

			// setup entrance structure
			entrance = Bits.GetShort(rom, exit_offset++) & 0xFFF;
			// The header's low 12 bits are the entrance, and upperBits is the top nibble of its
			// second byte.
			upperBits = rom[exit_offset++] >> 4;

			int index;
			byte[] map;
			SolidityTile[] solidityset;

			// get exits from tilemap 0
			int c = 0; // count how many exits we've got

			map = tilemap.Tilemaps_Bytes[0];
			solidityset = soliditySet.Tileset_tiles[0];
			for (index = 0; index < map.Length; index += 2)
			{
				// Masking to 10 bits selects the tile's entry in the solidity set.
				if (solidityset[Bits.GetShort(map, index) & 0x3FF].Exit)
				{
					Exit exit = new Exit();
					exit.Disassemble(exit_offset);
					// Maps are 64 tiles wide, so byte index 260 is tile 130, which gives X = 2 and
					// Y = 2.
					exit.X = (index >> 1) % 64;
					exit.Y = (index >> 1) / 64;
					exits.Add(exit);
					exit_offset += 2;
					c++;
				}
			}

			// get exits from tilemap 1
			map = tilemap.Tilemaps_Bytes[1];
			solidityset = soliditySet.Tileset_tiles[1];
			for (index = 0; index < map.Length; index += 2)
			{
				if (solidityset[Bits.GetShort(map, index) & 0x3FF].Exit)
				{
					Exit exit = new Exit();
					exit.Disassemble(exit_offset);
					exit.X = (index >> 1) % 64;
					exit.Y = (index >> 1) / 64;
					exits.Add(exit);
					exit_offset += 2;
					c++;
				}
			}

			Count = c;
		}

		/// <summary>
		/// Writes the exit pack back to the ROM
		/// </summary>
		public void Assemble()
		{
			int offset = this.offset;

			// upperBits is ORed onto the second header byte, so entrance must stay within 0xFFF to
			// keep the two apart.
			Bits.SetShort(rom, offset++, entrance);
			rom[offset++] |= (byte)(upperBits << 4);

			// Words are written in list order, which must match the tile scan order that
			// Disassemble read them in.
			foreach (Exit exit in exits)
			{
				exit.Assemble(offset);
				offset += 2;
			}
		}

		/// <summary>
		/// Removes this exit
		/// </summary>
		public void Remove()
		{
			if (currentExit < exits.Count)
			{
				exits.Remove(exits[currentExit]);
				CurrentExit = 0;
			}
		}

		public void Clear()
		{
			exits.Clear();
			currentExit = 0;
		}

		public void New(int index, Point p)
		{
		}

		public void New(int index, Exit copy)
		{
		}
	}

	/// <summary>
	/// Handles exit data for tilemaps
	/// </summary>
	[Serializable]
	public class Exit
	{
		#region Fields

		public int Function;
		public bool ExitField;
		public bool D15;

		public int X; // a rough calculation of what the middle x tile for this exit is
		public int Y; // a rough calculation of what the middle y tile for this exit is

		public int Number;

		#endregion

		private byte[] rom
		{
			get { return Model.ROM; }
			set { Model.ROM = value; }
		}

		#region Properties

		public Destination Dst
		{
			// Number indexes Model.Destinations directly, so it must be a valid destination index.
			get { return Model.Destinations[Number]; }
			set { Model.Destinations[Number] = value; }
		}

		#region Destination properties

		public int Destination
		{
			get { return Dst.Dst; }
			set { Dst.Dst = value; }
		}

		public byte DstX
		{
			get { return Dst.DstX; }
			set { Dst.DstX = value; }
		}

		public byte DstY
		{
			get { return Dst.DstY; }
			set { Dst.DstY = value; }
		}

		public byte DstF
		{
			get { return Dst.DstF; }
			set { Dst.DstF = value; }
		}
		#endregion
		#endregion

		/// <summary>
		/// Gets the properties of this exit
		/// </summary>
		public void Disassemble(int offset)
		{
			// Bits 11-13 are Function, bit 14 is ExitField, bit 15 is D15, and bits 0-10 are the
			// number. Function 5 adds 0x800 to the number, so 0x2803 gives Function 5 and Number
			// 0x803.
			int exit_data = Bits.GetShort(rom, offset);
			Function = (exit_data >> 11) & 7;
			ExitField = (exit_data & 0x4000) == 0x4000;
			D15 = (exit_data & 0x8000) == 0x8000;
			exit_data = exit_data & 0x7FF;
			if (Function == 5)
				exit_data += 0x800;
			Number = exit_data;
		}

		/// <summary>
		/// Writes all of the properties of this exit to the ROM
		/// </summary>
		public void Assemble(int offset)
		{
			// The flags and Function are set or ORed over Number's high byte. For Function 5,
			// Number's bit 11 lands on Function's low bit, which is already 1.
			Bits.SetShort(rom, offset++, Number);
			Bits.SetBit(rom, offset, 6, ExitField);
			Bits.SetBit(rom, offset, 7, D15);
			rom[offset] |= (byte)(Function << 3);
		}

		public Exit Copy()
		{
			return new Exit();
		}
	}

	/// <summary>
	/// Handles destination data for exits
	/// </summary>
	[Serializable]
	public class Destination : Element
	{
		#region Fields
		private int index;
		public int Offset;

		private int dst;
		private byte dstX;
		private byte dstY;
		private byte dstF;

		// Settings
		public bool B0b6;
		public bool B0b7;
		public bool B3b3;
		public bool B3b4;
		public bool B3b5;
		public bool B3b6;
		public bool B3b7;
		#endregion

		private byte[] rom
		{
			get { return Model.ROM; }
			set { Model.ROM = value; }
		}

		#region Properties

		/// <summary>
		/// Gets an index to the destination (also an exit number)
		/// </summary>
		public override int Index
		{
			get { return index; }
			set { index = value; }
		}

		#region Destination properties
		public int Dst
		{
			get { return dst; }
			set { dst = value; }
		}

		public byte DstX
		{
			get { return dstX; }
			set { dstX = value; }
		}

		public byte DstY
		{
			get { return dstY; }
			set { dstY = value; }
		}

		public byte DstF
		{
			get { return dstF; }
			set { dstF = value; }
		}
		#endregion
		#endregion

		public Destination(int index, int offset)
		{
			Index = index;
			Offset = offset;
			Disassemble();
		}

		/// <summary>
		/// Gets the properties of this destination
		/// </summary>
		public void Disassemble()
		{
			// Records are four bytes long. Byte 0 holds X in bits 0-5 plus two flags, and byte 1
			// holds Y in bits 0-5 with DstF in bits 6-7. Bytes 2-3 hold Dst in 11 bits, with five
			// flags in the top of byte 3. Index 5 starts at Offset + 20.
			int p = (Index * 4) + Offset;
			dstX = (byte)(rom[p] & ~0xC0);
			B0b6 = Bits.GetBit(rom, p, 6);
			B0b7 = Bits.GetBit(rom, p++, 7);
			dstY = (byte)(rom[p] & ~0xC0);
			dstF = (byte)(rom[p++] >> 6);
			// p advances by only one here, so it now points at byte 3 for the flag reads.
			dst = Bits.GetShort(rom, p++) & 0x7FF;
			B3b3 = Bits.GetBit(rom, p, 3);
			B3b4 = Bits.GetBit(rom, p, 4);
			B3b5 = Bits.GetBit(rom, p, 5);
			B3b6 = Bits.GetBit(rom, p, 6);
			B3b7 = Bits.GetBit(rom, p, 7);
		}

		/// <summary>
		/// Writes all of the properties of this destination to the ROM
		/// </summary>
		public void Assemble()
		{
			// DstX and DstY must stay below 0x40, DstF below 4 and Dst below 0x800. Any higher
			// bits are overwritten by, or mixed into, the neighbouring fields.
			int p = (Index * 4) + Offset;
			rom[p] = dstX;
			Bits.SetBit(rom, p, 6, B0b6);
			Bits.SetBit(rom, p++, 7, B0b7);
			rom[p] = dstY;
			rom[p++] |= (byte)(dstF << 6);
			Bits.SetShort(rom, p++, dst);
			Bits.SetBit(rom, p, 3, B3b3);
			Bits.SetBit(rom, p, 4, B3b4);
			Bits.SetBit(rom, p, 5, B3b5);
			Bits.SetBit(rom, p, 6, B3b6);
			Bits.SetBit(rom, p, 7, B3b7);
		}

		public Exit Copy()
		{
			return new Exit();
		}

		public override void Clear()
		{
		}
	}
}
