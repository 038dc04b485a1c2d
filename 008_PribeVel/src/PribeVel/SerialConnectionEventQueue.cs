/*
 * Passes queued serial connection states on to CalvoroAsyncConnectionInterface: DataAvailable pops
 * one item, casts it to ConnectionInfo and calls DequeSerialConnectionStatus.
 */
using System;

using GlobalCommunication;
using Calvoro.CBIB.Public;
using PribeVel.Connection;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class SerialConnectionEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            try
            {
                // Any exception from Pop, the cast or the handler is discarded below, and the item
                // is not retried.
                CalvoroAsyncConnectionInterface.DequeSerialConnectionStatus((ConnectionInfo)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
