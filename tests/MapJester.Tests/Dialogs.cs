using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace MapJester.Tests
{
	/// <summary>
	/// Answers the modal dialogs that the program shows while a test runs: each dialog opened
	/// during the action is closed with the next of the given answers, and its text is kept.
	/// </summary>
	public static class Dialogs
	{
		public static List<string> Answer(Action action, params DialogResult[] answers)
		{
			List<string> shown = new List<string>();
			Queue<DialogResult> queue = new Queue<DialogResult>(answers);
			HashSet<Form> before = new HashSet<Form>();
			foreach (Form form in Application.OpenForms)
				before.Add(form);
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (!before.Contains(form) && form.Modal && form.Visible)
					{
						shown.Add(form.Text + ": " + Texts(form));
						form.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.Cancel;
						return;
					}
				}
			};
			timer.Start();
			try
			{
				action();
			}
			finally
			{
				timer.Stop();
				timer.Dispose();
			}
			return shown;
		}

		private static string Texts(Control control)
		{
			string text = "";
			// A message box paints its text, so it is read from the form's own string fields.
			foreach (FieldInfo field in control.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (field.FieldType == typeof(string))
					text += field.GetValue(control) + " ";
			foreach (Control child in control.Controls)
				text += child.Text + " " + Texts(child);
			return text;
		}
	}
}
