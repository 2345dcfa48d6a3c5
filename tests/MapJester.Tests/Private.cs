using System.Reflection;
using System.Windows.Forms;

namespace MapJester.Tests
{
	/// <summary>
	/// Reaches the forms' private fields and handlers, which the tests drive as the user would.
	/// </summary>
	public static class Private
	{
		public static object Field(object obj, string name)
		{
			return obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
		}

		public static T Field<T>(object obj, string name)
		{
			return (T)Field(obj, name);
		}

		public static object Invoke(object obj, string name, params object[] args)
		{
			return obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, args);
		}

		public static MouseEventArgs Mouse(int x, int y)
		{
			return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
		}
	}
}
