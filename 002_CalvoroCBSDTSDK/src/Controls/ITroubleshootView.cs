using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    /// <summary>
    /// Passive view of the troubleshoot screen
    /// </summary>
    public interface ITroubleshootView
    {
        /// <summary>
        /// Troubleshoot button clicked event
        /// </summary>
        event EventHandler TroubleshootClick;

        /// <summary>
        /// An error has occured in the device
        /// </summary>
        event EventHandler<CustomEventArgs<bool>> DeviceError;
    }
}
