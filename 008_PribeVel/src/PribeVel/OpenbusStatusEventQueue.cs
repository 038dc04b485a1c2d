/*
 * Passes queued Openbus connection states on to CalvoroAsyncConnectionInterface. DataAvailable
 * pops one item, casts it to OpenbusConnectionInfo and calls DequeOpenbusStatus.
 */
using System;

using GlobalCommunication;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using PribeVel.Connection;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class OpenbusStatusEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            try
            {
                // An exception from Pop, the cast or the handler is caught below, and the item is
                // dropped.
                CalvoroAsyncConnectionInterface.DequeOpenbusStatus((OpenbusConnectionInfo)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
