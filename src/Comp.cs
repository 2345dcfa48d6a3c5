using System;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public static class Comp
	{
		public static byte[] DecompressSD3_TILESETS(byte[] rom, int offset) { throw new NotImplementedException(); }
		public static byte[] DecompressSD3_GRAPHICS(byte[] rom, int index) { throw new NotImplementedException(); }
		public static byte[] DecompressSD3_TILEMAPS(byte[] rom, int offset) { throw new NotImplementedException(); }
		public static byte[] DecompressSD3_SOLIDITY(byte[] rom, int offset) { throw new NotImplementedException(); }
		public static byte[] DecompressSD3_WMGRAPHICSET(byte[] rom, int offset) { throw new NotImplementedException(); }
		public static byte[] DecompressSD3_WMTILEMAP(byte[] rom, int offset) { throw new NotImplementedException(); }
		public static byte[] Compress(byte[] data) { throw new NotImplementedException(); }
	}
}
