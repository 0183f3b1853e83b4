using Melsarex.MultiMark.Interfaces;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melsarex.MultiMark.Lib {
    /// <summary>
    /// One pen for each input device: its position in the controller's container client
    /// coordinates, its tool, colour and size, its button states and the window that shows it.
    /// </summary>
    public class MultiPen {
        public static bool BUTTONSTATE_DOWN = true;
        public static bool BUTTONSTATE_UP = false;

        /// <summary>
        /// Buttons 0..6, the numbers UpdateDevices copies from the device.
        /// </summary>
        private const int BUTTON_MAX = 7;

        private PaintBoxController controller;
        private bool[] buttonstate = new bool[BUTTON_MAX];
        private bool[] buttonclicked = new bool[BUTTON_MAX];
        private bool[] buttonreleased = new bool[BUTTON_MAX];

        public int Index { get; private set; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public bool IsMaster { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// A MultiDrawMode value; -1 until the pen is set up.
        /// </summary>
        public int PenType { get; set; }
        public int PenSize { get; set; }
        public Color Color { get; private set; }
        public Bitmap Brush { get; private set; }
        public PenCursor Cursor { get; private set; }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int OldX { get; private set; }
        public int OldY { get; private set; }
        public int DragStartX { get; private set; }
        public int DragStartY { get; private set; }

        public IMultiControl LastHandled { get; set; }
        public IMultiControl LastClickedControl { get; set; }
        public DateTime LastClickedTime { get; set; }

        public MultiPen(PaintBoxController controller, InputDevice device, int index, int id, string name) {
            this.controller = controller;
            Index = index;
            ID = id;
            Name = name;
            Enabled = true;
            PenType = -1;
            Cursor = new PenCursor();
        }

        /// <summary>
        /// The colour and the round dot of PenSize that DrawBrush and DrawStamp put on the canvas.
        /// </summary>
        public void SetBrushColor(Color color) {
            Color = color;
            Brush = new Bitmap(PenSize, PenSize);
            using (Graphics g = Graphics.FromImage(Brush))
            using (SolidBrush b = new SolidBrush(color)) {
                g.FillEllipse(b, 0, 0, PenSize, PenSize);
            }
        }

        public void SetPosition(int x, int y) {
            OldX = X;
            OldY = Y;
            X = x;
            Y = y;
            Cursor.Location = controller.PointToScreen(new Point(x, y));
        }

        /// <summary>
        /// A click is latched on up-to-down and a release on down-to-up, until cleared.
        /// </summary>
        public void SetButtonState(int button, bool state) {
            if (state && !buttonstate[button]) buttonclicked[button] = true;
            if (!state && buttonstate[button]) buttonreleased[button] = true;
            buttonstate[button] = state;
        }

        public bool GetButtonState(int button) {
            return buttonstate[button];
        }

        public bool isClicked(int button) {
            return buttonclicked[button];
        }

        public bool isReleased(int button) {
            return buttonreleased[button];
        }

        public void clearClicks() {
            Array.Clear(buttonclicked, 0, BUTTON_MAX);
        }

        public void clearReleased() {
            Array.Clear(buttonreleased, 0, BUTTON_MAX);
        }

        /// <summary>
        /// Called on the click just dispatched: the pen's position becomes the drag start.
        /// </summary>
        public void SetClicked(int button) {
            DragStartX = X;
            DragStartY = Y;
        }

        public void Reset() {
            Array.Clear(buttonstate, 0, BUTTON_MAX);
            clearClicks();
            clearReleased();
            OldX = X;
            OldY = Y;
        }
    }

    /// <summary>
    /// The small top-level window that shows a pen's tool icon at the pen's place.
    /// </summary>
    public class PenCursor : Form {
        public PenCursor() {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
        }

        public void SetBitmap(Bitmap bitmap) {
            BackgroundImage = bitmap;
            Size = bitmap.Size;
        }
    }
}
