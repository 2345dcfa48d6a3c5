using System;
using System.Windows.Forms;

namespace MAPJESTER
{
	/// <summary>
	/// The program's start: Model holds the one instance.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Model.Program = new Program();
			Application.Run(new MainWindow());
		}
	}
}
