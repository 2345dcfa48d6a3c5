namespace MAPJESTER
{
	/// <summary>
	/// A numbered record of the ROM that can be cleared.
	/// </summary>
	public abstract class Element
	{
		public abstract int Index { get; set; }
		public abstract void Clear();
	}
}
