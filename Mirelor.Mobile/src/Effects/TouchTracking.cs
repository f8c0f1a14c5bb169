using System;

namespace TouchTracking
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    /// <summary>
    /// A touch on the element that carries a TouchEffect.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
    }
}
