using System;

namespace MAPJESTER
{
	// SKELETON (issue 3): declared so the program builds; the bodies belong to issue 3.
	public class Location
	{
		public int ExitPackIndex { get; set; }
		public int TilemapPackPointer { get; set; }
		public int TilesetPackIndex { get; set; }
		public int PaletteSetIndex { get; set; }
		public int NPCMapIndex { get; set; }
		public NPCMap NPCMap { get; set; }
		public TilemapPack TilemapPack { get; set; }
		public bool DisableL1 { get; set; }
		public byte SpriteColorSwitch { get; set; }
		public bool B5b0, B5b1, B5b2, B5b3, B5b5, B5b6, UseWindDrum;

		public Location(int index) { throw new NotImplementedException(); }
		public void Assemble() { throw new NotImplementedException(); }
	}
}
