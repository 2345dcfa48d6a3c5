/*
 * Lists the editing modes a map drawing tool can be in.
 */
using System.Windows.Forms;

namespace MAPJESTER
{
	public enum Drawing 
	{
		None,
		Draw,
		Erase,
		Fill,
		FillAll,
		ReplaceColor,
		Dropper,
		Select
	}
}
