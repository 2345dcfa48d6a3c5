using System;

namespace MAPJESTER
{
	/// <summary>
	/// A tileset pack, 7 bytes at 0xD0750 + index * 7: the L1 and L2 tileset numbers, the
	/// animation, the priority set index, one byte not used here, and the graphics pack pointer.
	/// </summary>
	public class TilesetPack
	{
		public int TilesetL1, TilesetL2, Animation, PrioritySet;

		/// <summary>
		/// The graphics pack pointer, relative to 0xC0000.
		/// </summary>
		public int GraphicsPack_pointer { get; set; }

		/// <summary>
		/// The pack in Model.GraphicsPacks that GraphicsPack_pointer points at.
		/// </summary>
		public GraphicsPack GraphicsPack { get { return Model.GetGraphicsPack(GraphicsPack_pointer + 0xC0000); } }

		private byte[] rom { get { return Model.ROM; } set { Model.ROM = value; } }

		public TilesetPack(int index)
		{
			int offset = index * 7 + 0xD0750;
			TilesetL1 = rom[offset];
			TilesetL2 = rom[offset + 1];
			Animation = rom[offset + 2];
			PrioritySet = rom[offset + 3];
			GraphicsPack_pointer = Bits.GetShort(rom, offset + 5);
		}
	}
}
