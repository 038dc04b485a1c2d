/*
 * Holds the service contexts saved for a presenter while another presenter is active.
 */
using Calvoro.CB.SDT.SDK.Communication.Core;

namespace Calvoro.CB.SDT.SDK.MVP
{
    public class PresenterContext
    {
        internal IServiceContext[] ServiceContexts { get; set; }

    }
}
