using System;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class TilesetPack
	{
		public int TilesetL1, TilesetL2, Animation, PrioritySet;
		public int GraphicsPack_pointer { get; set; }
		public GraphicsPack GraphicsPack { get { throw new NotImplementedException(); } }

		public TilesetPack(int index) { throw new NotImplementedException(); }
	}
}
