/*
 * View contract raising TroubleshootClick and a DeviceError event carrying a bool.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public interface ITroubleshootView
    {

        event EventHandler<CustomEventArgs<bool>> DeviceError;

        event EventHandler TroubleshootClick;
    }
}
