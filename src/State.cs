namespace MAPJESTER
{
	/// <summary>
	/// The editors' shared view and tool switches: which layers are drawn and which tool is on.
	/// </summary>
	public class State
	{
		private static State instance = new State();
		public static State Instance { get { return instance; } }

		public bool Layer1 = true;
		public bool Layer2 = true;
		public bool Layer3 = true;
		public bool NPCs = true;
		public bool BG = true;
		public bool Priority1 = true;
		public bool TileMods = false;

		public bool Draw = false;
		public bool Erase = false;
		public bool Fill = false;
		public bool Select = false;
		public bool TileGrid = false;
	}
}
