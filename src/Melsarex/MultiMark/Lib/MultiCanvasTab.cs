/*
 * A tab page that hosts one MultiCanvas document, scrolls it and keeps the file name, full path
 * and directory used for saving. It can open a document from a file or create a blank one with a
 * given size and background, stretched to the tab or not. Blank documents are named from a counter
 * shared by all tabs, placed in the current directory and flagged FirstSave. Entering, scrolling
 * or resizing the tab forces a full canvas repaint; when not stretched, resizing also centres the
 * canvas.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Melsarex.MultiMark.Interfaces;

namespace Melsarex.MultiMark.Lib
{
    public class MultiCanvasTab : TabPage
    {
        /// <summary>
        /// Shared by all tabs and bumped once per blank document only, so the first is
        /// "MultiPainting 1.png", the next "MultiPainting 2.png".
        /// </summary>
        public static int DocCounter = 1;
        public MultiCanvas MultiCanvas { get; set; }


        public bool StretchMode { get; set; }

        string filename;
        string fullpath;
        string directory;
        private System.ComponentModel.IContainer components;

        public string FileName
        {
            get
            {
                return filename;
            }

        }

        public string Directory
        {
            get
            {
                return directory;
            }
        }
       
        public string FullPath
        {
            get
            {
                return fullpath;
            }
            set
            {
                // All three values derive from the same input; only FullPath is made absolute.
                // "pics/a.png" gives FileName "a.png", Directory "pics" and FullPath resolved
                // against the current directory.
                filename = Path.GetFileName(value);
                fullpath = Path.GetFullPath(value);
                directory = Path.GetDirectoryName(value);
            }
        }

        public IMultiControl MultiControl
        {
            get
            {
                return MultiCanvas;
            }
        }
        /// <summary>
        /// True for a blank document that has not been saved to a chosen path yet.
        /// </summary>
        public bool FirstSave { get; set; }

        public MultiCanvasTab(string filename)
        {
            InitializeComponent();
            this.AutoScroll = true;
            this.MultiCanvas = new MultiCanvas();
            MultiCanvas.IsActive = true;
            // If the file does not exist the canvas keeps its default state, but the tab still
            // takes the path and title.
            this.LoadFile(filename);
            this.Controls.Add(MultiCanvas);


        }

        public MultiCanvasTab(int width, int height, Color backcolor, bool strechmodeon)
        {
            InitializeComponent();
            this.AutoScroll = true;
            this.MultiCanvas = new MultiCanvas();
            MultiCanvas.IsActive = true;
            // BackColor must be set before SetSize, because SetSize creates the canvas and
            // NewCanvas fills it with the current BackColor.
            MultiCanvas.BackColor = backcolor;
            MultiCanvas.SetSize(width, height);
            this.Width = width + 30;
            this.Height = height + 30;

            if (strechmodeon)
            {
                // Docked Fill, the control follows the tab's size, and its size events run SetSize
                // on the canvas.
                MultiCanvas.Dock = System.Windows.Forms.DockStyle.Fill;
                StretchMode = true;
            }
            else
            {
                MultiCanvas.Dock = System.Windows.Forms.DockStyle.None;
                StretchMode = false;
            }
            directory = System.IO.Directory.GetCurrentDirectory();
            filename = string.Format("MultiPainting {0}.png",DocCounter);
            DocCounter++;
            fullpath = directory + "\\" + filename;
            this.FirstSave = true;
            this.Text = filename;
            this.Controls.Add(MultiCanvas);


        }




        private void MultiCanvasTab_Leave(object sender, EventArgs e)
        {
        }

        private void MultiCanvasTab_Enter(object sender, EventArgs e)
        {
            this.InvalidateCanvas();
        }

        public bool IsActive
        {
            get
            {
                if (this.MultiCanvas == null)
                    return false;
                else
                    return this.MultiCanvas.IsActive;
            }
            set
            {
                if (this.MultiCanvas == null)
                    return;
                else
                    this.MultiCanvas.IsActive = value;
            }
        }

        /// <summary>
        /// Forces the next canvas paint to redraw the whole bitmap.
        /// </summary>
        public void InvalidateCanvas()
        {
            this.MultiCanvas.MustValidate = true;
            this.MultiCanvas.Invalidate();
        }


        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }



        public void LoadFile(String filename)
        {
            this.MultiCanvas.LoadFile(filename);
            // FullPath refreshes the file name that becomes the tab title.
            this.FullPath = filename;
            this.FirstSave = false;
            this.Text = this.filename;

        }

        public void Save()
        {
            this.MultiCanvas.SaveFile(this.FullPath);
            this.FirstSave = false;
        }

        /// <summary>
        /// Saves under a new path and retitles the tab from its file name.
        /// </summary>
        public void Save(string filename)
        {
            this.MultiCanvas.SaveFile(filename);
            this.FullPath = filename;
            this.Text = this.filename;
            this.FirstSave = false;
        }

        private void MultiCanvasTab_ClientSizeChanged(object sender, EventArgs e)
        {
            //Document must be revalidate
            this.MultiCanvas.MustValidate = true;
            this.MultiCanvas.Invalidate();
        }

        private void MultiCanvasTab_Scroll(object sender, ScrollEventArgs e)
        {
            //Document must be revalidate
            this.MultiCanvas.MustValidate = true;
            this.MultiCanvas.Invalidate();
        }

        private void MultiCanvasTab_SizeChanged(object sender, EventArgs e)
        {

            // Without stretch mode the canvas is centred in the client area; when the client area
            // is smaller, it starts at the top left so auto-scroll reaches all of it. The scroll
            // position is added because child positions are relative to the scrolled view.
            if (!this.StretchMode)
            {
                // Client width 800 with a 600-wide canvas gives Left 100; at client width 500 it
                // gives 0 plus AutoScrollPosition.X, which is zero or negative once scrolled.
                this.MultiCanvas.Left = Math.Max(0, (this.ClientSize.Width - this.MultiCanvas.Width) / 2) + this.AutoScrollPosition.X;
                this.MultiCanvas.Top = Math.Max(0, (this.ClientSize.Height - this.MultiCanvas.Height) / 2) + this.AutoScrollPosition.Y;
            }
            //Document must be revalidate
            this.InvalidateCanvas();
        }


		#region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	
        /// <summary>
        /// Wires the tab's scroll, size, enter and leave handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 
            // MultiCanvasTab
            // 
            this.Scroll += new System.Windows.Forms.ScrollEventHandler(this.MultiCanvasTab_Scroll);
            this.SizeChanged += new System.EventHandler(this.MultiCanvasTab_SizeChanged);
            this.Enter += new System.EventHandler(this.MultiCanvasTab_Enter);
            this.Leave += new EventHandler(MultiCanvasTab_Leave);
            this.ResumeLayout(false);
        }
        #endregion

    }
}
