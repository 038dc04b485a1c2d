/*
 * Exposes a read-only ServiceType property that returns a System.Type; no setter is declared.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IServiceContext
    {
        Type ServiceType { get; }
    }
}
