/*
 * Declares the move event's delegate and its argument type, which carries no data.
 */
using System;
using System.Windows;

namespace NGPR.Behaviors
{
    public delegate void MoveEventHandler(object sender, MoveEventArgs e);

    public class MoveEventArgs : EventArgs
    {
    }
}
