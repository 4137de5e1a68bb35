using System;
using System.Windows;

namespace NGPR.Controls
{
    /// <summary>The pan view's rectangle position, in the filter tile's full size.</summary>
    public class PanViewPositionEventArgs : EventArgs
    {
        public PanViewPositionEventArgs(Point position)
        {
            Position = position;
        }

        public Point Position { get; private set; }
    }
}
