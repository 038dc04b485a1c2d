/*
 * Exposes a read-only Type property that returns a System.Type, with no setter declared.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public interface IConvertion
    {
        Type Type { get; }
    }
}
