using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Windows.Forms;

namespace MAPJESTER.Undo
{
	/// <summary>
	/// Treats the change between two tiles' graphics as a command that can be undone.
	/// </summary>
	internal class GraphicEdit : Command
	{
		private byte[] changes;
		private byte[] graphics;
		private bool autoRedo = false;

		public bool AutoRedo()
		{
			return autoRedo;
		}

		public GraphicEdit(byte[] graphics, byte[] changes)
		{
			this.graphics = graphics;
			this.changes = changes;
		}

		/// <summary>
		/// Swaps the contents of graphics and changes in place, so the same call both undoes the
		/// edit and redoes it.
		/// </summary>
		public void Execute()
		{
			byte[] tmp = Bits.Copy(graphics);
			changes.CopyTo(graphics, 0);
			tmp.CopyTo(changes, 0);
		}
	}
}
