using Melsarex.MultiMark.Lib;

namespace Melsarex.MultiMark {
    /// <summary>
    /// The drawing modes MultiCanvas acts on, by the values of MultiDrawMode stored in
    /// MultiPen.PenType.
    /// </summary>
    public enum MultiShapes {
        Brush = MultiDrawMode.Brush,
        Pencil = MultiDrawMode.Pencil,
        BucketFill = MultiDrawMode.Fill,
        Ellipse = MultiDrawMode.FillEllipse,
        Rectangle = MultiDrawMode.FillRectangle,
        SprayCan = MultiDrawMode.Spraycan,
        Eraser = MultiDrawMode.Eraser,
        Stamp = MultiDrawMode.Stamp
    }
}
