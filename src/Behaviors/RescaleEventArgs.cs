/*
 * Carries no data; it only marks a rescale event.
 */
using System;

namespace NGPR.Behaviors
{
    public class RescaleEventArgs : EventArgs
    {
    }
}
