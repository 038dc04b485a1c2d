/*
 * Declares one DataFilled event of plain EventHandler type, so subscribers receive only a sender
 * and an EventArgs.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public interface IDataFilled
    {
        event EventHandler DataFilled;
    }
}
