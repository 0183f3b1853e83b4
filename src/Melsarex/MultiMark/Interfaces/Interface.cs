/*
 * Declares the contract a drawing control meets to take pen input: an activity flag, a canvas
 * image, per-button pen callbacks, invalidation, size and position, and a per-pen active state.
 * PaintBoxController drives controls through it. A click delegate and an empty event-args type sit
 * alongside.
 */
using Melsarex.MultiMark.Lib;
using System.Drawing;

namespace Melsarex.MultiMark.Lib {
    public delegate void ClickHandler(System.Windows.Forms.Control sender, MultiPaintEventArgs mpe);             

    public class MultiPaintEventArgs : System.EventArgs {
    }
}

namespace Melsarex.MultiMark.Interfaces {

    public interface IMultiControl {
        bool IsActive { get; set; }
        Image Canvas { get; set; }    
        void OnDragged(int button, MultiPen mp);
        void OnClicked(int button, MultiPen mp);
        void OnDoubleClicked(int button, MultiPen mp);
        void OnReleased(int button, MultiPen mp);        
        void OnButtonDown(int button, MultiPen mp);
        void DoInvalidate();
        bool MustValidate { get; set; }
        void InvalidateAll();
        PaintBoxController PaintBoxController { get; set; }
        
        Point PointToClient(Point point);
        int Width { get; set; }
        int Height { get; set; }
        int Top { get; set; }
        int Left { get; set; }
        bool IsActivePen(MultiPen mp);
        void SetActivePenState(MultiPen mp, bool state);
        /// <summary>
        /// Maps a point into this control's coordinates. GenerateEvents passes pen positions
        /// through it before its drag and bounds tests.
        /// </summary>
        Point RelativePosition(Point p);
        
    }
}
