/*
 * Declares a DataFilled event with the standard EventHandler signature for implementers.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public interface IDataFilled
    {
        event EventHandler DataFilled;
    }
}
