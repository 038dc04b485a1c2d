/*
 * Holds a copy of FastFrameMonitor's id-to-frame map so OnGetContext and OnSetContext can save and
 * restore it; ServiceType ties the context to that generic service.
 */
using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Core;

namespace Calvoro.CB.SDT.SDK.Communication.Services.FrameMonitoring
{
    internal class FastFrameMonitorContext<U, D> : IServiceContext
        where U : struct, System.IConvertible
        where D : struct, System.IConvertible
    {
        public System.Type ServiceType => typeof(FastFrameMonitor<U, D>);
        public Dictionary<string, U>? _frameParamsSnapshot;
    }
}
