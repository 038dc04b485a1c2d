/*
 * A view raises TroubleshootClick as a plain event and raises DeviceError with CustomEventArgs
 * that carry a bool.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;

using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public interface ITroubleshootView
    {
        event EventHandler TroubleshootClick;

        event EventHandler<CustomEventArgs<bool>> DeviceError;
    }
}
