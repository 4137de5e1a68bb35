/*
 * Declares a handler delegate and an event-argument type that carries no data.
 */
using System;
using System.Windows;

namespace NGPR.Behaviors
{
    public delegate void ReviewMoveEventHandler(object sender, ReviewMoveEventArgs e);

    public class ReviewMoveEventArgs : EventArgs
    {
    }
}
