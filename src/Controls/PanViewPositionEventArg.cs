using System;
using System.Windows;

namespace NGPR.Controls
{
    /// <summary>The pan view's rectangle position, in the filter tile's full size.</summary>
    public class PanViewPositionEventArg : EventArgs
    {
        public PanViewPositionEventArg(Point position)
        {
            Position = position;
        }

        public Point Position { get; private set; }
    }
}
