/*
 * Declares a context contract exposing a single Type through ServiceType.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Core
{
    public interface IServiceContext
    {
        Type ServiceType { get; }
    }
}
