/*
 * Context handed to services through SetContext, exposing a ServiceType.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IServiceContext
    {
        Type ServiceType { get; }
    }
}
