/*
 * Contract exposing a single Type property for conversion implementations.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public interface IConvertion
    {
        Type Type { get; }
    }
}
