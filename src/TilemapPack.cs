using System;
using System.Collections.Generic;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class TilemapPack
	{
		public int Offset;
		public int L1_offset { get; set; }
		public int L2_offset { get; set; }
		public int MapWidth { get; set; }
		public int MapHeight { get; set; }
		public List<Tilemod> L1_mods = new List<Tilemod>();
		public List<Tilemod> L2_mods = new List<Tilemod>();
		public Tilemod CurrentTilemod { get; set; }
		public int Size { get { throw new NotImplementedException(); } }

		public TilemapPack(int offset) { throw new NotImplementedException(); }
		public void Assemble() { throw new NotImplementedException(); }
	}
}
