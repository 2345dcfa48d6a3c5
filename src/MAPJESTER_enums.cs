using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// Types of tileset of tiles currently supported.
	/// </summary>
	public enum TilesetType
	{
		Location, World
	}

	/// <summary>
	/// Types of tilemaps currently supported.
	/// </summary>
	public enum TilemapType
	{
		/// <summary>
		/// None means no tilemap.
		/// </summary>
		Location, Mod, Template, None
	}
	
	/// <summary>
	/// Describes a script by whether on an Event, Character, Vehicle, Map, etc.
	/// </summary>
	public enum ScriptType
	{
		/// <summary>
		/// Null means no script owner.
		/// </summary>
		Event, Character, Vehicle, Map, Null
	}
	
	/// <summary>
	/// Types of entities in the main TreeView
	/// </summary>
	public enum EType
	{
		EventScript, Location
	}

	/// <summary>
	/// Opens a file picked from a most-recently-used list.
	/// </summary>
	public interface IMRUClient
	{
		void OpenMRUFile(string fileName);
	}

	public enum MessageIcon 
	{
		None, Error, Info, Warning
	}
}
