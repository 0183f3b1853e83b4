using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Melsarex;
using Melsarex.MultiMark;
using Melsarex.MultiMark.Lib;
using Xunit;

namespace MultiMark.Tests
{
	public class ProgramTests
	{
		static MainForm Start()
		{
			Ui.NewDeviceLayer();
			var main = (MainForm)Ui.Show(new MainForm());
			Ui.Until(() => main.Controller.MasterPen != null);
			return main;
		}

		static ToolStripItem Menu(MainForm main, string menu, string item)
		{
			var top = (ToolStripMenuItem)main.MainMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == menu);
			return top.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.Replace("&", "") == item);
		}

		static TabControl Documents(MainForm main)
		{
			return main.Controls.OfType<TabControl>().Single();
		}

		static MultiCanvasTab NewDocument(MainForm main)
		{
			Ui.OnNextForm(f => f is NewMultiDocForm, f => f.AcceptButton.PerformClick());
			Menu(main, "&File", "New...").PerformClick();
			return (MultiCanvasTab)Documents(main).SelectedTab;
		}

		static void Xdotool(string args)
		{
			using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
				xdotool.WaitForExit();
			Ui.Pump(60);
		}

		[Fact]
		public void TheProgramStartsItsPensAndFileNewAddsAnActiveCanvas()
		{
			using (MainForm main = Start())
			{
				Assert.True(main.Controller.IsRunning);
				Assert.Equal("mouse", main.Controller.MasterPen.Name);
				Assert.Equal(InputDeviceType.MOUSE, AppKitNet.Instance.GetDeviceByIndex(AppKitNet.Instance.MasterMouseIndex).Type);
				main.Width -= 100;
				Assert.Equal(Documents(main).ClientSize, new Size(main.Controller.Width, main.Controller.Height));

				MultiCanvasTab first = NewDocument(main);
				Assert.Same(main.Controller, first.MultiCanvas.PaintBoxController);
				Assert.True(first.IsActive);
				MultiCanvasTab second = NewDocument(main);
				Assert.Equal(2, Documents(main).TabCount);
				Assert.True(second.IsActive);
				Assert.False(first.IsActive);

				main.Close();
				Assert.False(main.Controller.IsRunning);
				Assert.True(first.MultiCanvas.IsDisposed);
			}
		}

		[Fact]
		public void TheSystemMouseDrawsADotAndALineAndTheToolsMenuSwitchesTheTool()
		{
			using (MainForm main = Start())
			{
				MultiCanvas canvas = NewDocument(main).MultiCanvas;
				Point dot = canvas.PointToScreen(new Point(40, 40));
				Xdotool(string.Format("mousemove {0} {1}", dot.X, dot.Y));
				Xdotool("mousedown 1");
				Xdotool("mouseup 1");
				Assert.True(Pixels.Is(canvas, 40, 40, Color.Black));
				Assert.InRange(Pixels.CountNot(canvas, Color.White, new Rectangle(0, 0, 160, 160)), 1, 40);

				Xdotool(string.Format("mousemove {0} {1}", dot.X, dot.Y + 40));
				Xdotool("mousedown 1");
				for (int x = 20; x <= 100; x += 20)
					Xdotool(string.Format("mousemove {0} {1}", dot.X + x, dot.Y + 40));
				Xdotool("mouseup 1");
				for (int x = 45; x <= 135; x += 10)
					Assert.True(Pixels.Is(canvas, x, 80, Color.Black), "x = " + x);
				using (var screen = new Bitmap(1, 1))
				{
					using (Graphics g = Graphics.FromImage(screen))
						g.CopyFromScreen(dot, Point.Empty, screen.Size);
					Assert.Equal(Color.Black.ToArgb(), screen.GetPixel(0, 0).ToArgb());
				}

				Menu(main, "&Tools", "FillRectangle").PerformClick();
				Assert.Equal((int)MultiDrawMode.FillRectangle, main.Controller.MasterPen.PenType);
				main.Close();
			}
		}

		[Fact]
		public void SavingANeverSavedDocumentGoesToSaveAs()
		{
			using (MainForm main = Start())
			{
				MultiCanvasTab tab = NewDocument(main);
				bool asked = false;
				Ui.OnNextForm(f => f != main && !(f is PenCursor), f => { asked = true; f.Close(); });
				Menu(main, "&File", "Save").PerformClick();
				Assert.True(asked);
				Assert.True(tab.FirstSave);
				main.Close();
			}
		}
	}
}
