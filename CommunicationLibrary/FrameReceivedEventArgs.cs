using System;
namespace CommunicationLibrary
{
    /// <summary>
    /// Event that raises when a frame has been received
    /// </summary>
    public class FrameReceivedEventArgs : EventArgs
    {
    }
}
