using System;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class PaletteSet
	{
		public int[][] Palettes;

		public PaletteSet(byte[] rom, int index, int offset, int count, int size, int length) { throw new NotImplementedException(); }
		public void Assemble() { throw new NotImplementedException(); }
	}
}
