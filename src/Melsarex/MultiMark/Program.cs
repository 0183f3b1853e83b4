using System;
using System.Windows.Forms;

namespace Melsarex.MultiMark
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
