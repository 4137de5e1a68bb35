/*
 * Declares the delegate type for rescale events, taking RescaleEventArgs.
 */
using System.Windows;

namespace NGPR.Behaviors
{
    public delegate void RescaleEventHandler(object sender, RescaleEventArgs e);
}
