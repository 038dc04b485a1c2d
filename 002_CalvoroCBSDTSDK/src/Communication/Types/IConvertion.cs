/*
 * Declares a contract exposing a single Type through its Type property.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public interface IConvertion
    {
		Type Type { get; }
	}
}
