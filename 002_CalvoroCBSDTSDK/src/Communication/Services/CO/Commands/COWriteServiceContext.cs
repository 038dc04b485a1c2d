/*
 * Context for COWriteService that carries no state, only the type of the service it belongs to.
 */
using System;
using Calvoro.CB.SDT.SDK.Communication.Core;

namespace Calvoro.CB.SDT.SDK.Communication.Services.CO.Commands
{
    internal class COWriteServiceContext : Core.IServiceContext
    {
        public Type ServiceType => typeof(COWriteService);
    }
}
