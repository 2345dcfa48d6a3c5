using System.Drawing;

namespace MAPJESTER.Properties
{
	/// <summary>
	/// The images embedded in the program.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// A blank 8x8 tile, the backdrop of transparent areas.
		/// </summary>
		internal static Bitmap _transparent
		{
			get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("MAPJESTER.Properties.transparent.png")); }
		}
	}
}
