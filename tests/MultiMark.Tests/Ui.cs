using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Melsarex;
using Melsarex.MultiMark.Lib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiMark.Tests
{
	/// <summary>
	/// Runs the message loop of the test's thread, which owns the windows the test made.
	/// </summary>
	static class Ui
	{
		public static void Pump(int ms)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				Thread.Sleep(2);
			}
		}

		public static void Until(Func<bool> condition, int ms = 5000)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < ms, "timed out");
				Application.DoEvents();
				Thread.Sleep(2);
			}
		}

		/// <summary>
		/// Acts on the first visible form that matches once it is shown, such as a modal dialog.
		/// </summary>
		public static void OnNextForm(Func<Form, bool> match, Action<Form> act)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 20 };
			timer.Tick += (s, e) =>
			{
				var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form == null)
					return;
				timer.Stop();
				act(form);
			};
			timer.Start();
		}

		/// <summary>
		/// A fresh AppKitNet.Instance, as at a new start of the program, fed by the appkit stand-in
		/// from the given event lines once activated.
		/// </summary>
		public static void NewDeviceLayer(params string[] events)
		{
			typeof(AppKitNet).GetField("appkitnet", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, events);
			Environment.SetEnvironmentVariable("APPKIT_EVENTS", file);
		}

		public static Form Show(Form form)
		{
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(0, 0);
			form.Show();
			Pump(50);
			return form;
		}
	}
}

namespace MultiMark.Tests
{
	/// <summary>
	/// The controller with its timer's two steps callable one at a time.
	/// </summary>
	class Controller : PaintBoxController
	{
		public Controller(Control container) : base(container)
		{
		}

		public void Poll()
		{
			UpdateDevices();
		}

		public void Dispatch()
		{
			GenerateEvents();
		}
	}

	/// <summary>
	/// A form as the program joins it: a started controller, whose master pen is the system
	/// pointer's, and one canvas registered at (20, 10) in the form.
	/// </summary>
	class Rig : IDisposable
	{
		public readonly Form Form;
		public readonly Controller Controller;
		public readonly MultiCanvas Canvas;

		public Rig(params string[] events)
		{
			Ui.NewDeviceLayer(events);
			Form = Ui.Show(new Form { ClientSize = new Size(400, 300) });
			Controller = new Controller(Form);
			Controller.SetSize(400, 300);
			Canvas = AddCanvas();
			Controller.Start();
			Ui.Until(() => Controller.MasterPen != null);
		}

		/// <summary>
		/// A rig whose timer is stopped, so that the test alone moves and dispatches the master pen.
		/// </summary>
		public static Rig Paused()
		{
			var rig = new Rig();
			rig.Controller.Pauze();
			return rig;
		}

		public MultiPen Pen
		{
			get { return Controller.MasterPen; }
		}

		public MultiCanvas AddCanvas()
		{
			var canvas = new MultiCanvas { Left = 20, Top = 10 };
			canvas.SetSize(200, 150);
			Form.Controls.Add(canvas);
			Controller.AddMultiControl(canvas);
			return canvas;
		}

		/// <summary>
		/// Moves the master pen to (x, y) in the form, sets button 1 and dispatches one tick.
		/// </summary>
		public void Pen1(int x, int y, bool down)
		{
			// A press comes where the pen already is, as when the user clicks.
			if (down && !Pen.GetButtonState(1))
				Pen.SetPosition(x, y);
			Pen.SetPosition(x, y);
			Pen.SetButtonState(1, down);
			Controller.Dispatch();
		}

		public void Dispose()
		{
			Controller.Pauze();
			AppKitNet.Instance.Stop();
			Form.Dispose();
		}
	}

	static class Pixels
	{
		public static Color At(MultiCanvas canvas, int x, int y)
		{
			return ((Bitmap)canvas.Canvas).GetPixel(x, y);
		}

		public static bool Is(MultiCanvas canvas, int x, int y, Color color)
		{
			return At(canvas, x, y).ToArgb() == color.ToArgb();
		}

		public static int CountNot(MultiCanvas canvas, Color color, Rectangle area)
		{
			int n = 0;
			for (int x = area.Left; x < area.Right; x++)
				for (int y = area.Top; y < area.Bottom; y++)
					if (!Is(canvas, x, y, color))
						n++;
			return n;
		}
	}
}
