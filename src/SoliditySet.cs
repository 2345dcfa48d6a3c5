using System;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class SoliditySet
	{
		public SolidityTile[][] Tileset_tiles = new SolidityTile[2][];

		public SoliditySet(int index) { throw new NotImplementedException(); }
	}

	public class SolidityTile
	{
		public bool Exit;
	}
}
