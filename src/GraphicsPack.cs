using System;
using System.Collections.Generic;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class GraphicsPack
	{
		public int Offset;
		public List<ushort> Graphics_indexes = new List<ushort>();

		public GraphicsPack(int offset) { throw new NotImplementedException(); }
		public GraphicsPack(ref int offset) { throw new NotImplementedException(); }
	}
}
