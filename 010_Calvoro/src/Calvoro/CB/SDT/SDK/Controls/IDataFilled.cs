/*
 * Contract for objects that raise a DataFilled event with plain EventArgs.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public interface IDataFilled
    {
        event EventHandler DataFilled;
    }
}
