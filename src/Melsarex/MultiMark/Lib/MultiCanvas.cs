/*
 * A Windows Forms control that keeps one bitmap, Canvas, which several pens draw into. Pen event
 * handlers route each pen by its PenType to a drawing method that renders with GDI+ and merges the
 * changed rectangle into region; DoInvalidate then invalidates that region and resets it. Painting
 * either draws the whole Canvas when MustValidate is set, or copies only the clipped area, and
 * then overlays each pen's WorkSheet bitmap, which holds an ellipse or rectangle still being
 * dragged. A shape sheet is created on click, redrawn on every drag and stamped into Canvas on
 * release. Bucket fill copies the locked bitmap bytes into rgbValues, fills them with a queue and
 * copies them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Melsarex.MultiMark;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Melsarex.MultiMark.Interfaces;

namespace Melsarex.MultiMark.Lib
{
	/// <summary>
	/// Canvas control that several pens draw on at once. Strokes go straight into the Canvas
	/// bitmap, and each changed rectangle is merged into region (for Invalidate); a partial repaint
	/// copies the repainted area from Canvas.
	/// </summary>
	public class MultiCanvas : UserControl, IMultiControl
	{
        /// <summary>
        /// Dirty area gathered by the drawing methods since the last DoInvalidate; it starts as a
        /// 1x1 rectangle at the origin rather than an empty region.
        /// </summary>
        private Region region;
        /// <summary>
        /// Per-pen temporary shape bitmap and its top-left point in screen coordinates, created
        /// lazily by getWorkSheet.
        /// </summary>
        private Dictionary<MultiPen, WorkSheet> WorkSheets;
        /// <summary>
        /// Maps a MultiPen to a boxed bool; a pen with no entry counts as inactive.
        /// </summary>
        private Hashtable ActiveMultiPens;
        private bool isActive;
        /// <summary>
        /// BGRA byte copy of the canvas pixels, filled by FloodFill; IsColor and SetColor read and
        /// write it, so it must be filled before they are called.
        /// </summary>
        private byte[] rgbValues;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// When true, the next paint draws the whole Canvas and clears the flag.
        /// </summary>
        public bool MustValidate { get; set; }
        /// <summary>
        /// When true, SetSize rebuilds the canvas even when the new size is smaller, cropping the
        /// image.
        /// </summary>
        public bool MustScaleDown { get; set; }

        public Image Canvas
        {
            // Because the getter makes a 1x1 canvas when none exists, reading Canvas does not
            // return null.
            get
            {
                //Create a canvas (if it's missing)
                if (myCanvas == null)
                {
                    myCanvas = NewCanvas(1, 1);
                }
                return myCanvas;
            }
            set
            {
                // The setter does not dispose the old image, so callers that replace it (SetSize,
                // LoadFile) dispose it first.
                if (value == null) return; //This is meaningless here
                myCanvas = value; //Next time we get the Canvas, it'll be the intended one
            }
		}

        private Image myCanvas;


        /// <summary>
        /// Unknown pens give false instead of a missing-key cast.
        /// </summary>
        public bool IsActivePen(MultiPen mp)
        {
            if (ActiveMultiPens.Contains(mp) == false)
                return false;
            return (bool)ActiveMultiPens[mp];
        }

        public void SetActivePenState(MultiPen mp, bool state)
        {
            ActiveMultiPens[mp] = state;
        }

        /// <summary>
        /// Draws the image at its natural size at canvas pixel (x, y) and flags a full repaint; it
        /// does not call Invalidate itself.
        /// </summary>
        public void Paste(Image i, int x, int y)
        {
            if (Canvas == null) return;
            Graphics g = Graphics.FromImage(this.Canvas);
            g.DrawImageUnscaled(i, new Point(x, y));
            g.Dispose();
            MustValidate = true;
        }

        public PaintBoxController PaintBoxController { get; set; }

        public MultiCanvas()
		{
			// UserPaint with AllPaintingInWmPaint leaves all drawing to MultiCanvas_Paint, and
			// ResizeRedraw invalidates the whole control on resize.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			InitializeComponent();
			// Together with the Resize handler wired in InitializeComponent, a size change goes
			// through SetSize.
			this.SizeChanged += new EventHandler(MultiCanvas_SizeChanged);
            IsActive = true;
            region = new Region(new Rectangle(0, 0, 1, 1));
            this.WorkSheets = new Dictionary<MultiPen, WorkSheet>();
            this.ActiveMultiPens = new Hashtable();
            // Font scaling in InitializeComponent can resize the control and so make a canvas
            // before the owner sets its size and BackColor; it is dropped so the first SetSize or
            // LoadFile makes the canvas.
            if (this.myCanvas != null) this.myCanvas.Dispose();
            this.myCanvas = null;

        }


        /// <summary>
        /// New sheets have a null Canvas, which the other methods read as no shape in progress.
        /// </summary>
        private WorkSheet getWorkSheet(MultiPen mp)
        {
            WorkSheet ws;
            if (WorkSheets.TryGetValue(mp, out ws))
                return ws;
            ws = new WorkSheet();
            WorkSheets.Add(mp, ws);
            return ws;
        }

		/// <summary>
		/// The canvas is rebuilt only when it must grow (or MustScaleDown is set); old pixels are
		/// copied to the top-left and any new area has BackColor from NewCanvas. The new bitmap
		/// takes both requested sizes: a 100x80 canvas with SetSize(120, 50) becomes 120x50,
		/// keeping the upper 50 rows.
		/// </summary>
		public void SetSize(int width, int height)
		{
            if (Canvas == null) return;
            if ((this.MustScaleDown) ||(width > Canvas.Width) || (height > Canvas.Height))
			{
				Bitmap newCanvas = NewCanvas(width, height);
                Graphics gNewCanvas = Graphics.FromImage(newCanvas);
                gNewCanvas.DrawImage(Canvas, 0, 0);
                gNewCanvas.Dispose();
                Canvas.Dispose();
				Canvas = newCanvas;
			}

			// Setting Size in one step raises Resize and SizeChanged, whose handlers call SetSize
			// again with the same values; that call finds the canvas already large enough, so it
			// only flags validation (with MustScaleDown it makes the same-sized canvas again).
			this.Size = new Size(width, height);
			this.MustValidate = true;
            
		}


		private void MultiCanvas_SizeChanged(Object sender, EventArgs e)
		{
            
            SetSize(this.Width, this.Height);
		}
		/// <summary>
		/// Gets or Sets the State to control whether the component should live to the
		/// PenEvents or not.
		/// </summary>
		public bool IsActive
		{
			set
			{
				isActive = value;
			}
			get
			{
				return isActive;
			}
		}


		private void MultiCanvas_Paint(object sender, PaintEventArgs e)
		{

            // Nothing is painted until a controller with a pen list is attached.
            if (this.PaintBoxController == null || this.PaintBoxController.MultiPens == null) return;
            if (this.MustValidate)
            {
                //If the Size of the image is changed, the Image can be cut off.

                e.Graphics.DrawImage(Canvas, 0, 0);
                MustValidate = false;
                return;
            }

            // Partial repaint copies the area being repainted from Canvas (under Mono that is the
            // bounds of the dirty rectangles, all of it cleared to the background), then overlays
            // each pen's temporary shape at its screen-relative position.
            e.Graphics.DrawImage(Canvas, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);

            // getWorkSheet adds an empty sheet for any pen that has none yet, so this loop can
            // grow WorkSheets.
            foreach (MultiPen mp in this.PaintBoxController.MultiPens)
            {
                WorkSheet workSheet = getWorkSheet(mp);
                if (workSheet.Canvas != null)
	                e.Graphics.DrawImage(workSheet.Canvas, this.RelativePosition(workSheet.Point));
            }
		}


        /// <summary>
        /// The index assumes 4 bytes per pixel in B, G, R, A order with rows of exactly Width*4
        /// bytes, as in the Format32bppArgb canvases from NewCanvas. For a 100-pixel-wide canvas,
        /// point (3, 2) gives (2*100+3)*4 = 812, so bytes 812 to 815 are B, G, R, A. All four
        /// channels must match.
        /// </summary>
        public bool IsColor(Point p, Color color)
        {
            int i = ((p.Y * this.Canvas.Width + p.X) * 4);
            byte b = rgbValues[i];
            byte g = rgbValues[i + 1];
            byte r = rgbValues[i + 2];
            byte a = rgbValues[i + 3];
            if (a != color.A) return false;
            if (r != color.R) return false;
            if (g != color.G) return false;
            if (b != color.B) return false;
            return true;
        }

        /// <summary>
        /// Writes the same layout IsColor reads.
        /// </summary>
        public void SetColor(Point p, Color color)
        {
            int i = ((p.Y * this.Canvas.Width+ p.X) * 4);
            rgbValues[i + 3] = color.A;
            rgbValues[i + 2] = color.R;
            rgbValues[i + 1] = color.G;
            rgbValues[i] = color.B;
        }

        /// <summary>
        /// Breadth-first, 4-connected fill on rgbValues. Each neighbour is recoloured as it is
        /// enqueued, so it no longer matches the target and cannot be queued twice. Bounds come
        /// from the control's Width and Height.
        /// </summary>
        public void QueueFloodFill(Point p, Color targetcolor, Color replacementcolor)
        {
            Queue<Point> queue = new Queue<Point>();

            if (!IsColor(p, targetcolor)) return;
            // If the replacement matched the target, filled pixels would still match and the queue
            // would never empty; this check compares only R, G and B.
            if ((targetcolor.R == replacementcolor.R) &&
                (targetcolor.G == replacementcolor.G) &&
                (targetcolor.B == replacementcolor.B)) return;


            queue.Enqueue(p);
            do
            {
                Point pt = queue.Dequeue();
                // Only the start point can be out of range here, since neighbours are
                // bounds-checked before they are queued.
                if ((pt.X >= this.Width) || (pt.X < 0) ||
                     (pt.Y < 0) || (pt.Y >= this.Height)) continue;


                // Recolours the start point; neighbours were already recoloured when they were
                // queued.
                if (IsColor(pt, targetcolor))
                    SetColor(pt, replacementcolor);

                if (pt.X > 0)
                    if (IsColor(new Point(pt.X - 1, pt.Y), targetcolor))
                    {
                        SetColor(new Point(pt.X - 1, pt.Y), replacementcolor);
                        queue.Enqueue(new Point(pt.X - 1, pt.Y));
                    }

                if (pt.X < (this.Width - 1))
                    if (IsColor(new Point(pt.X + 1, pt.Y), targetcolor))
                    {
                        SetColor(new Point(pt.X + 1, pt.Y), replacementcolor);
                        queue.Enqueue(new Point(pt.X + 1, pt.Y));
                    }

                if (pt.Y > 0)
                    if (IsColor(new Point(pt.X, pt.Y - 1), targetcolor))
                    {
                        SetColor(new Point(pt.X, pt.Y - 1), replacementcolor);
                        queue.Enqueue(new Point(pt.X, pt.Y - 1));
                    }

                if (pt.Y < (this.Height - 1))
                    if (IsColor(new Point(pt.X, pt.Y + 1), targetcolor))
                    {
                        SetColor(new Point(pt.X, pt.Y + 1), replacementcolor);
                        queue.Enqueue(new Point(pt.X, pt.Y + 1));
                    }
            } while (queue.Count > 0);
                
            
        }

		/// <summary>
		/// The filename parameter must refer to a valid image format which can be displayed by
		/// the Image Class. That is, png,jpeg,bmp. 
		/// </summary>
		/// <param name="filename"></param>
        public void LoadFile(string filename)
        {
            // A missing file leaves the canvas unchanged and raises no error.
            if (!System.IO.File.Exists(filename)) return;
            // The file is drawn onto a new 32bpp ARGB canvas and then disposed, which releases the
            // file lock that Image.FromFile holds and gives the byte layout FloodFill expects.
            Image loadedFile = Image.FromFile(filename);
            if (Canvas != null) Canvas.Dispose();
            Canvas = NewCanvas(loadedFile.Width, loadedFile.Height);
            Graphics g = Graphics.FromImage(Canvas);

            g.DrawImage(loadedFile, 0, 0);
            g.Dispose();
            loadedFile.Dispose();

            // Setting Size raises the size events and re-enters SetSize, which finds the canvas
            // already large enough unless MustScaleDown is set.
            this.Size = Canvas.Size;
            MustValidate = true;
            this.Invalidate();
        }

        /// <summary>
        /// PNG is written whatever the file extension; failures are shown in a message box and not
        /// rethrown.
        /// </summary>
        public void SaveFile(string filename)
        {
            try
            {
                //Always save as PNG
                Canvas.Save(filename, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error Saving file. The message is: " + ex.Message);
            }
        }


        public void FloodFill(MultiPen mp)
        {
            Point p = RelativePosition(new Point(mp.X, mp.Y));
            // IsActive is cleared while the bits are locked and set again on both exit paths.
            this.IsActive = false;
            //Avoid PaintEvents

            Bitmap bmp = this.Canvas as Bitmap;
            Rectangle bounds = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // The bitmap's own pixel format is used for the lock, so the byte indexing below holds
            // for 32bpp canvases.
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(bounds, System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr ptr = bmpData.Scan0;

            // Declare an array to hold the bytes of the bitmap. 
            int bytes = Math.Abs(bmpData.Stride) * bmp.Height;
            this.rgbValues = new byte[bytes];

            // Copy the RGB values into the array.
            System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);

            int k = (p.Y * bmp.Width + p.X) * 4;
            Color target = Color.FromArgb(rgbValues[k + 3], rgbValues[k + 2], rgbValues[k + 1], rgbValues[k]);

            // If the start pixel already has the pen colour, the bits are unlocked without writing
            // back.
            if (target == mp.Color)
            {
                bmp.UnlockBits(bmpData);
                this.IsActive = true;
                return;
            }

            // The fill works only on the managed copy; it reaches the bitmap when it is copied
            // back before UnlockBits.
            QueueFloodFill(p, target, mp.Color);

            // Copy the RGB values back to the bitmap
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, ptr, bytes);

            // Unlock the bits.
            bmp.UnlockBits(bmpData);

            this.IsActive = true;
        }

        /// <summary>
        /// Erases by painting BackColor with SourceCopy, which replaces pixels, alpha included,
        /// instead of blending them. With a Transparent background it paints Color.Empty, whose
        /// alpha is 0, so erased pixels become transparent.
        /// </summary>
        protected void DrawEraser(MultiPen mp)
        {
            Graphics g = Graphics.FromImage(this.Canvas);
            SolidBrush bgBrush;
            if (this.BackColor != System.Drawing.Color.Transparent)
            {
                bgBrush = new SolidBrush(this.BackColor);
            }
            else
                bgBrush = new SolidBrush(System.Drawing.Color.Empty);
            Pen bgPen = new Pen(bgBrush, mp.PenSize);
            bgPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            bgPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            bgPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            Point newp = RelativePosition(new Point(mp.X, mp.Y));
            Point oldp = RelativePosition(new Point(mp.OldX, mp.OldY));

            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            g.DrawLine(bgPen, oldp.X, oldp.Y, newp.X, newp.Y);
            g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

            // The dirty rectangle is the segment's bounding box padded by half the pen width. Old
            // (10,10), new (20,14) and PenSize 6 give (7, 7, 16, 10).
            int min_x = Math.Min(oldp.X, newp.X);
            int min_y = Math.Min(oldp.Y, newp.Y);
            int max_x = Math.Max(oldp.X, newp.X);
            int max_y = Math.Max(oldp.Y, newp.Y);
            int w = max_x - min_x;
            int h = max_y - min_y;
            Rectangle rectangle = new Rectangle(min_x - mp.PenSize / 2,
                                               min_y - mp.PenSize / 2,
                                               w + mp.PenSize,
                                               h + mp.PenSize);
            region.Union(rectangle);

            bgPen.Dispose();
            bgBrush.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Same stroke and dirty-rectangle rule as DrawEraser, but in the pen colour with normal
        /// blending.
        /// </summary>
        protected void DrawPen(MultiPen mp)
        {

            Graphics g = Graphics.FromImage(this.Canvas);
            Point newp = RelativePosition(new Point(mp.X, mp.Y));
            Point oldp = RelativePosition(new Point(mp.OldX, mp.OldY));

            // A click without movement becomes a one-pixel diagonal segment instead of a
            // zero-length line.
            if (oldp == newp)
            {
                oldp.X = oldp.X - 1;
                oldp.Y = oldp.Y - 1;
            }

            Pen pen = new Pen(mp.Color, mp.PenSize);
            pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            g.DrawLine(pen, oldp.X, oldp.Y, newp.X, newp.Y);

            int min_x = Math.Min(oldp.X, newp.X);
            int min_y = Math.Min(oldp.Y, newp.Y);
            int max_x = Math.Max(oldp.X, newp.X);
            int max_y = Math.Max(oldp.Y, newp.Y);
            int w = max_x - min_x;
            int h = max_y - min_y;
            Rectangle rectangle = new Rectangle(min_x - mp.PenSize / 2,
                                               min_y - mp.PenSize / 2,
                                               w + mp.PenSize,
                                               h + mp.PenSize);
            region.Union(rectangle);


            pen.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Draws the brush image centred on the pen point.
        /// </summary>
        public void DrawBrush(MultiPen mp)
        {
            if (mp.Brush == null) return;
            Graphics g;
            Point p = this.RelativePosition(new Point(mp.X, mp.Y));
            Point pt = new Point(p.X - mp.Brush.Width / 2, p.Y - mp.Brush.Height / 2);
            g = Graphics.FromImage(this.Canvas);
            g.DrawImage(mp.Brush, pt.X, pt.Y);

            // The rectangle starts 5 pixels above and left of the image and ends at its right and
            // bottom edges. A 20x20 brush at (50,50) is drawn at (40,40) and marks (35, 35, 25,
            // 25).
            Rectangle rectangle = new Rectangle(pt.X - 5,
                pt.Y - 5, mp.Brush.Width + 5, mp.Brush.Height + 5);
            region.Union(rectangle);

            g.Dispose();
        }

        /// <summary>
        /// Draws exactly as DrawBrush does.
        /// </summary>
        public void DrawStamp(MultiPen mp)
        {
            if (mp.Brush == null) return;

            Graphics g;

            Point p = this.RelativePosition(new Point(mp.X, mp.Y));
            Point pt = new Point(p.X - mp.Brush.Width / 2, p.Y - mp.Brush.Height / 2);
            g = Graphics.FromImage(this.Canvas);
            g.DrawImage(mp.Brush, pt.X, pt.Y);

            Rectangle rectangle = new Rectangle(pt.X - 5,
                pt.Y - 5, mp.Brush.Width + 5, mp.Brush.Height + 5);
            region.Union(rectangle);

            g.Dispose();
        }

        /// <summary>
        /// Each call scatters 10 one-pixel strokes within about PenSize/2 of the pen point on each
        /// axis, using the controller's shared Random. The dirty square spans PenSize on every
        /// side, wider than the scatter.
        /// </summary>
        public void DrawSprayCan(MultiPen mp)
        {
            Graphics g = Graphics.FromImage(this.Canvas);
            Point newp = RelativePosition(new Point(mp.X, mp.Y));


            Pen pen = new Pen(mp.Color, 1);
            Random rand = this.PaintBoxController.Random;
            for (int i = 0; i < 10; i++)
            {

                int x = (int)(newp.X + Math.Sin(rand.NextDouble() * 6.28) * rand.Next(-mp.PenSize, mp.PenSize) / 2d);
                int y = (int)(newp.Y + Math.Sin(rand.NextDouble() * 6.28) * rand.Next(-mp.PenSize, mp.PenSize) / 2d);

                g.DrawLine(pen, x, y, x + rand.Next(-1, 1), y + rand.Next(-1, 1));
            }
            pen.Dispose();

            Rectangle rectangle = new Rectangle(newp.X - mp.PenSize,
                                               newp.Y - mp.PenSize,
                                               mp.PenSize * 2,
                                               mp.PenSize * 2);
            region.Union(rectangle);

            g.Dispose();
        }

        /// <summary>
        /// Stamps the pen's finished shape into Canvas at its converted point and marks the whole
        /// sheet bitmap dirty. It then disposes the sheet and sets it to null, so painting stops
        /// overlaying it and later DrawTempShape calls return early.
        /// </summary>
        public void DrawWorkCanvas(MultiPen mp)
        {
            WorkSheet ws = getWorkSheet(mp);
            if (ws.Canvas == null) return;
            Graphics g = Graphics.FromImage(this.Canvas);
            Point p = this.RelativePosition(ws.Point);
           g.DrawImage(ws.Canvas, p);

            Rectangle rectangle = new Rectangle(p.X,
                                               p.Y,
                                               ws.Canvas.Width, ws.Canvas.Height);
            region.Union(rectangle);

            g.Dispose();
            ws.Canvas.Dispose();
            ws.Canvas = null;
        }

        /// <summary>
        /// Sizes are clamped to at least 1x1 because Bitmap rejects zero or negative dimensions.
        /// The 32bpp ARGB format is what FloodFill's byte indexing relies on.
        /// </summary>
        protected Bitmap NewCanvas(int width, int height)
        {
            if (width <= 0) width = 1;
            if (height <= 0) height = 1;
            Bitmap bm = new Bitmap(width,
                            height,System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Graphics g = Graphics.FromImage(bm);
            g.Clear(this.BackColor);
            g.Dispose();
            return bm;
        }

        /// <summary>
        /// Fills the whole canvas with BackColor and forces a full repaint.
        /// </summary>
        public void ClearCanvas()
        {
            Graphics g = Graphics.FromImage(this.Canvas);
            g.Clear(this.BackColor);
            g.Dispose();
            this.InvalidateAll();
           
        }
        /// <summary>
        /// Redraws the preview of a shape being dragged from the drag start to the current pen
        /// point. The top-left corner goes into ws.Point in screen coordinates; this works in place
        /// because WorkSheet is a class and Point is a field. Start (100,80) with current (60,120)
        /// gives Point (60,80) and a 40x40 shape.
        /// </summary>
        public void DrawTempShape(MultiPen mp, MultiDrawMode drawmode)
        {

            WorkSheet ws = getWorkSheet(mp);
            if (ws.Canvas == null) return;

            Point p = new Point(mp.X, mp.Y);
            Point o = new Point(mp.DragStartX, mp.DragStartY);

            if (p.X < o.X)
            {
                if (p.Y < o.Y)
                {
                    ws.Point.X = p.X;
                    ws.Point.Y = p.Y;
                }
                else
                {
                    ws.Point.X = p.X;
                    ws.Point.Y = o.Y;
                }
            }
            else
            {
                if (p.Y < o.Y)
                {
                    ws.Point.X = o.X;
                    ws.Point.Y = p.Y;
                }
                else
                {
                    ws.Point.X = o.X;
                    ws.Point.Y = o.Y;
                }
            }



            int w = Math.Abs(p.X - o.X);
            int h = Math.Abs(p.Y - o.Y);

            Point r = RelativePosition(ws.Point);


            // The sheet grows with 50 pixels of slack once the shape reaches its size: a 200x200
            // sheet dragged to w = 230, h = 10 becomes 280x250.
            if ((w >= ws.Canvas.Width) || (h >= ws.Canvas.Height))
            {
                Bitmap bmp = NewCanvas(Math.Max(w, ws.Canvas.Width) + 50, Math.Max(h, ws.Canvas.Height) + 50);
                ws.Canvas.Dispose();
                ws.Canvas = bmp;
            }

            Graphics g = Graphics.FromImage(ws.Canvas);

            // The sheet is cleared to transparent on every call, so only the current shape
            // remains.
            g.Clear(System.Drawing.Color.Empty);

            SolidBrush bgBrush = new SolidBrush(mp.Color);
            if (drawmode == MultiDrawMode.FillRectangle)
                g.FillRectangle(bgBrush, 0, 0, w, h);
            if (drawmode == MultiDrawMode.FillEllipse)
                g.FillEllipse(bgBrush, 0, 0, w, h);

            // The dirty bounds are padded by how far the pen moved since its last event, so the
            // area of a larger previous preview is repainted too. A move of 8 right and 3 down
            // widens the box by 8 on each side and heightens it by 3 on each side.
            int penwidth = Math.Abs(mp.X - mp.OldX);
            int penheight = Math.Abs(mp.Y - mp.OldY);

            Rectangle bounds = new Rectangle(r.X - penwidth, r.Y - penheight, w + 2 * penwidth, h + 2 * penheight);

            region.Union(bounds);

            g.Dispose();
            bgBrush.Dispose();


        }

        /// <summary>
        /// Ellipse and rectangle pens commit their preview here; every pen type then flushes the
        /// dirty region.
        /// </summary>
        public void OnReleased(int button, MultiPen mp)
        {

            switch (mp.PenType)
            {
                case (int)MultiShapes.Ellipse:
                    DrawWorkCanvas(mp);

            
                    break;
                case (int)MultiShapes.Rectangle:
                    DrawWorkCanvas(mp);
            

                    break;

            }
            


            this.DoInvalidate();
        }

        /// <summary>
        /// Bucket fill needs a full repaint because the fill can change any part of the canvas;
        /// IsActivePen is not checked here.
        /// </summary>
        public void OnDoubleClicked(int button, MultiPen mp)
        {
            switch (mp.PenType)
            {
                case (int)MultiShapes.BucketFill:
                    FloodFill(mp);
                    this.MustValidate = true;
                    this.Invalidate();
                    break;


            };
        }

        /// <summary>
        /// Unlike OnDragged and OnButtonDown, this does not check IsActivePen; it calls ActivatePen
        /// on the controller first. Shape pens get a fresh 200x200 sheet here, which later drags
        /// grow as needed.
        /// </summary>
        public void OnClicked(int button, MultiPen mp)
        {
            this.PaintBoxController.ActivatePen(this, mp); 
            WorkSheet ws;
            switch (mp.PenType)
            {
           
                case (int)MultiShapes.Brush:
                    DrawBrush(mp);
                    break;
                case (int)MultiShapes.Stamp:
                    DrawStamp(mp);
                    break;
                case (int)MultiShapes.Pencil:
                    DrawPen(mp);
                    break;

                case (int)MultiShapes.Ellipse:

                    ws = getWorkSheet(mp);
                    ws.Canvas = new Bitmap(200, 200, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    break;
                case (int)MultiShapes.Rectangle:
                    ws = getWorkSheet(mp);
                    ws.Canvas = new Bitmap(200, 200, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    break;

                case (int)MultiShapes.Eraser:
                    DrawEraser(mp);
                    break;
            }



            this.DoInvalidate();

        }


        /// <summary>
        /// Convert the absolute position into relative to the paint box.
        /// This is to overcome the flaw of the PointToClient method if part of the paintbox is out of range
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Point RelativePosition(Point p)
        {
            // Maps a screen point into this control's client space and passes it through the
            // controller's PointToScreen; every drawing method uses the result as canvas pixel
            // coordinates, so PaintBoxController must be set.
            return this.PaintBoxController.PointToScreen(this.PointToClient(p));
        }

        public void OnButtonDown(int button, MultiPen mp)
        {
            // Only the spray can draws on button down.
            if (!this.IsActivePen(mp)) return;


            switch (mp.PenType)
            {
                case (int)MultiShapes.SprayCan:

                    DrawSprayCan(mp);
                    break;
            }


            this.DoInvalidate();

        }

        public void OnDragged(int button, MultiPen mp)
        {
            // Inactive pens are ignored, so only pens marked active draw while dragging.
            if (!this.IsActivePen(mp)) return;

            switch (mp.PenType)
            {
                case (int)MultiShapes.Brush:
                    DrawBrush(mp);
                    break;
                case (int)MultiShapes.Stamp:
                    DrawStamp(mp);
                    break;
                case (int)MultiShapes.Pencil:
                    DrawPen(mp);
                    break;
                

                case (int)MultiShapes.Ellipse:

                    DrawTempShape(mp, MultiDrawMode.FillEllipse);
                    break;
                case (int)MultiShapes.Rectangle:
                    DrawTempShape(mp,MultiDrawMode.FillRectangle);
                    break;

                case (int)MultiShapes.Eraser:
                    DrawEraser(mp);
                    break;


            }



            this.DoInvalidate();
        }

        /// <summary>
        /// Invalidates all rectangles gathered since the last call, then starts a new 1x1 region
        /// for the next pen event.
        /// </summary>
        public void DoInvalidate()
        {
            //Validate the regions
            //If the size of the mp.brush is bigger than the size of DragStarts
            // it will leave a trailing effect.
            this.Invalidate(this.region);

            //Reset the region
            this.region.Dispose();
            this.region = new Region(new Rectangle(0, 0, 1, 1));
        }



        /// <summary>
        /// This function invalidates all the MultiPen clients
        /// - canvas must be revalidate
        /// - redraws the whole canvas
        /// </summary>
        public void InvalidateAll()
        {
            // Full-repaint path: MustValidate makes the next paint draw the whole Canvas.
            this.MustValidate = true;
            this.Invalidate();
            return;
        }

        private void MultiCanvas_Resize(object sender, EventArgs e)
        {
            SetSize(this.Width, this.Height);
        }

		/// <summary>
		/// The region and the canvas are disposed whatever the disposing flag is.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
            this.region.Dispose();
            if (this.myCanvas != null)
                this.myCanvas.Dispose();
			base.Dispose(disposing);
		}
        #region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiCanvas));
			this.SuspendLayout();
			// 
			// MultiCanvas
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.White;
			this.BackgroundImage = (System.Drawing.Image)resources.GetObject("$this.BackgroundImage");
			this.Name = "MultiCanvas";
			this.Paint += new PaintEventHandler(this.MultiCanvas_Paint);
            this.Resize += new EventHandler(this.MultiCanvas_Resize);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// These members forward to the control's own position and size, so setting Width or Height
        /// through the interface resizes the control and reaches SetSize.
        /// </summary>
        Point IMultiControl.PointToClient(Point p)
        {
            return this.PointToClient(p);
        }
        int IMultiControl.Width
        {
            get
            {
                return this.Width;
            }
            set
            {
                this.Width = value;
            }
        }
        int IMultiControl.Height
        {
            get
            {
                return this.Height;
            }
            set
            {
                this.Height = value;
            }
        }
        int IMultiControl.Top
        {
            get
            {
                return this.Top;
            }
            set
            {
                this.Top = value;
            }
        }
        int IMultiControl.Left
        {
            get
            {
                return this.Left;
            }
            set
            {
                this.Left = value;
            }
        }
    }
     /// <summary>
     /// Canvas is null when no shape is in progress; Point is the shape's top-left in screen
     /// coordinates. Both are public fields so DrawTempShape can set Point.X and Point.Y in place.
     /// </summary>
     public class WorkSheet
        {
            public Bitmap Canvas;
            public Point Point;

        }
}
