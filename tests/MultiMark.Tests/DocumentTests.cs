using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melsarex.MultiMark.Lib;
using Xunit;

namespace MultiMark.Tests
{
	public class DocumentTests
	{
		[Fact]
		public void TheNewDocumentDialogSetsSizeStretchAndBackground()
		{
			using (var dialog = (NewMultiDocForm)Ui.Show(new NewMultiDocForm()))
			{
				var stretch = (CheckBox)dialog.Controls["cbStretchMode"];
				Control width = dialog.Controls.Find("numericWidth", true).Single();
				Control height = dialog.Controls.Find("numericHeight", true).Single();
				var colours = (ComboBox)dialog.Controls["comboBackgroundColor"];

				Assert.True(dialog.StretchModeOn);
				Assert.False(width.Enabled || height.Enabled);
				stretch.Checked = false;
				Assert.True(width.Enabled && height.Enabled);
				stretch.Checked = true;
				Assert.False(width.Enabled || height.Enabled);

				Assert.Equal(new object[] { Color.White, Color.Black, Color.Gray, Color.Transparent }, colours.Items.Cast<object>().ToArray());
				Assert.Equal(Color.White, dialog.DocumentBackgroundColor);
				colours.SelectedIndex = 1;
				Assert.Equal(Color.Black, dialog.DocumentBackgroundColor);
				Assert.Equal(new Size(800, 600), new Size(dialog.SelectedWidth, dialog.SelectedHeight));

				dialog.CancelButton.PerformClick();
				Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
				dialog.AcceptButton.PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
		}

		[Fact]
		public void ANewDocumentIsNumberedSizedColouredAndCentredOrStretched()
		{
			using (var form = Ui.Show(new Form { ClientSize = new Size(500, 400) }))
			{
				var tabs = new TabControl { Dock = DockStyle.Fill };
				form.Controls.Add(tabs);
				int number = MultiCanvasTab.DocCounter;
				var centred = new MultiCanvasTab(100, 80, Color.Black, false);
				var stretched = new MultiCanvasTab(300, 200, Color.Gray, true);
				tabs.TabPages.Add(centred);
				tabs.TabPages.Add(stretched);
				Ui.Pump(50);

				Assert.Equal("MultiPainting " + number + ".png", centred.Text);
				Assert.Equal("MultiPainting " + (number + 1) + ".png", stretched.Text);
				Assert.True(centred.FirstSave);
				Assert.Equal(new Size(100, 80), centred.MultiCanvas.Canvas.Size);
				Assert.True(Pixels.Is(centred.MultiCanvas, 0, 0, Color.Black));
				Assert.True(Pixels.Is(centred.MultiCanvas, 99, 79, Color.Black));
				Assert.Equal((centred.ClientSize.Width - 100) / 2, centred.MultiCanvas.Left);
				Assert.Equal((centred.ClientSize.Height - 80) / 2, centred.MultiCanvas.Top);

				Assert.Equal(stretched.ClientSize, stretched.MultiCanvas.Size);
				Assert.True(Pixels.Is(stretched.MultiCanvas, stretched.ClientSize.Width - 1, 0, Color.Gray));

				// A document larger than the tab starts at its top left, and stays there as the
				// tab is resized while scrolled.
				var large = new MultiCanvasTab(900, 700, Color.White, false);
				tabs.TabPages.Add(large);
				tabs.SelectedTab = large;
				Ui.Pump(50);
				Assert.Equal(Point.Empty, large.MultiCanvas.Location);
				large.AutoScrollPosition = new Point(100, 50);
				form.ClientSize = new Size(520, 420);
				Ui.Pump(50);
				Assert.Equal(large.AutoScrollPosition, large.MultiCanvas.Location);
				Assert.Equal(new Point(-100, -50), large.AutoScrollPosition);
			}
		}

		[Fact]
		public void AnOpenedImageFillsTheCanvasAndAMissingFileGivesAnEmptyOne()
		{
			string file = Path.Combine(Path.GetTempPath(), "opened.png");
			using (var image = new Bitmap(40, 30))
			{
				image.SetPixel(5, 6, Color.Red);
				image.Save(file, ImageFormat.Png);
			}
			var tab = new MultiCanvasTab(file);
			Assert.Equal("opened.png", tab.Text);
			Assert.False(tab.FirstSave);
			Assert.Equal(new Size(40, 30), tab.MultiCanvas.Size);
			Assert.Equal(new Size(40, 30), tab.MultiCanvas.Canvas.Size);
			Assert.True(Pixels.Is(tab.MultiCanvas, 5, 6, Color.Red));

			var missing = new MultiCanvasTab(Path.Combine(Path.GetTempPath(), "missing.png"));
			Assert.Equal("missing.png", missing.Text);
			Assert.Equal(0, Pixels.CountNot(missing.MultiCanvas, Color.White, new Rectangle(Point.Empty, missing.MultiCanvas.Canvas.Size)));
		}

		[Fact]
		public void SaveAsWritesAPngAndSaveWritesItAgain()
		{
			string file = Path.Combine(Path.GetTempPath(), "saved.bmp");
			var tab = new MultiCanvasTab(64, 64, Color.White, false);
			tab.Save(file);
			Assert.Equal("saved.bmp", tab.Text);
			Assert.False(tab.FirstSave);
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4).ToArray());

			tab.MultiCanvas.BackColor = Color.Blue;
			tab.MultiCanvas.ClearCanvas();
			tab.Save();
			using (var saved = new Bitmap(new MemoryStream(File.ReadAllBytes(file))))
				Assert.Equal(Color.Blue.ToArgb(), saved.GetPixel(10, 10).ToArgb());
		}

		[Fact]
		public void AFailedSaveShowsAMessageBox()
		{
			using (var form = Ui.Show(new Form()))
			{
				bool shown = false;
				Ui.OnNextForm(f => f != form && !(f is PenCursor), f => { shown = true; f.Close(); });
				new MultiCanvasTab(64, 64, Color.White, false).Save(Path.Combine(Path.GetTempPath(), "no-such-folder", "x.png"));
				Assert.True(shown);
			}
		}

		[Fact]
		public void TheCanvasClearsPastesAndGrowsButShrinksOnlyWhenScalingDown()
		{
			var canvas = new MultiCanvas { BackColor = Color.Yellow };
			canvas.SetSize(100, 80);
			canvas.ClearCanvas();
			using (var red = new Bitmap(10, 10))
			{
				using (Graphics g = Graphics.FromImage(red))
					g.Clear(Color.Red);
				canvas.Paste(red, 30, 20);
			}
			Assert.True(Pixels.Is(canvas, 39, 29, Color.Red));
			Assert.True(Pixels.Is(canvas, 40, 29, Color.Yellow));

			canvas.SetSize(400, 300);
			Assert.Equal(new Size(400, 300), canvas.Canvas.Size);
			Assert.True(Pixels.Is(canvas, 30, 20, Color.Red));
			Assert.True(Pixels.Is(canvas, 399, 299, Color.Yellow));
			canvas.SetSize(50, 40);
			Assert.Equal(new Size(400, 300), canvas.Canvas.Size);
			canvas.MustScaleDown = true;
			canvas.SetSize(50, 40);
			Assert.Equal(new Size(50, 40), canvas.Canvas.Size);
			Assert.True(Pixels.Is(canvas, 30, 20, Color.Red));

			canvas.ClearCanvas();
			Assert.Equal(0, Pixels.CountNot(canvas, Color.Yellow, new Rectangle(0, 0, 50, 40)));
		}
	}
}
