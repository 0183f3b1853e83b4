using System;
using System.Drawing;
using System.Windows.Forms;
using Melsarex.MultiMark.Helpers;
using Melsarex.MultiMark.Lib;

namespace Melsarex.MultiMark
{
	/// <summary>
	/// The main window: tabbed documents that every pen of the controller draws on.
	/// </summary>
	public class MainForm : Form
	{
		private TabControl documents;

		public PaintBoxController Controller { get; private set; }

		public MainForm()
		{
			Text = ApplicationInfo.ApplicationName;
			Size = new Size(1000, 750);

			documents = new TabControl();
			documents.Dock = DockStyle.Fill;
			documents.SelectedIndexChanged += (s, e) => ActivateSelected();

			var file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("&New...", null, (s, e) => NewDocument());
			file.DropDownItems.Add("&Open...", null, (s, e) => OpenDocument());
			file.DropDownItems.Add("&Save", null, (s, e) => Save());
			file.DropDownItems.Add("Save &As...", null, (s, e) => SaveAs());

			// The modes MultiCanvas acts on when a pen clicks, drags or holds its button.
			var tools = new ToolStripMenuItem("&Tools");
			foreach (MultiDrawMode mode in new[] { MultiDrawMode.Brush, MultiDrawMode.Pencil, MultiDrawMode.FillEllipse,
				MultiDrawMode.FillRectangle, MultiDrawMode.Spraycan, MultiDrawMode.Eraser, MultiDrawMode.Stamp })
			{
				tools.DropDownItems.Add(mode.ToString(), null, (s, e) => Controller.SetPenType(Controller.MasterPen, mode));
			}

			var menu = new MenuStrip();
			menu.Items.Add(file);
			menu.Items.Add(tools);
			Controls.Add(documents);
			Controls.Add(menu);
			MainMenuStrip = menu;

			Controller = new PaintBoxController(documents);
			// The container's client size is what relative motion is clamped to.
			Resize += (s, e) => Controller.SetSize(documents.ClientSize.Width, documents.ClientSize.Height);
			Shown += (s, e) =>
			{
				Controller.SetSize(documents.ClientSize.Width, documents.ClientSize.Height);
				Controller.Start();
			};
			FormClosing += (s, e) =>
			{
				Controller.Pauze();
				Controller.Dispose();
				AppKitNet.Instance.Stop();
			};
		}

		private MultiCanvasTab SelectedTab
		{
			get { return documents.SelectedTab as MultiCanvasTab; }
		}

		private void AddDocument(MultiCanvasTab tab)
		{
			documents.TabPages.Add(tab);
			Controller.AddMultiControl(tab.MultiControl);
			documents.SelectedTab = tab;
			ActivateSelected();
		}

		// Only the selected document takes pen events.
		private void ActivateSelected()
		{
			foreach (MultiCanvasTab tab in documents.TabPages)
				tab.IsActive = tab == documents.SelectedTab;
		}

		private void NewDocument()
		{
			using (var dialog = new NewMultiDocForm())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					AddDocument(new MultiCanvasTab(dialog.SelectedWidth, dialog.SelectedHeight, dialog.DocumentBackgroundColor, dialog.StretchModeOn));
			}
		}

		private void OpenDocument()
		{
			using (var dialog = new OpenFileDialog())
			{
				dialog.Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					AddDocument(new MultiCanvasTab(dialog.FileName));
			}
		}

		private void Save()
		{
			if (SelectedTab == null)
				return;
			if (SelectedTab.FirstSave)
				SaveAs();
			else
				SelectedTab.Save();
		}

		private void SaveAs()
		{
			if (SelectedTab == null)
				return;
			using (var dialog = new SaveFileDialog())
			{
				dialog.Filter = "PNG (*.png)|*.png";
				dialog.FileName = SelectedTab.FileName;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					SelectedTab.Save(dialog.FileName);
			}
		}
	}
}
