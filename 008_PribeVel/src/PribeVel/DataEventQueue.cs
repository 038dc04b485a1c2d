/*
 * Passes queued data snapshots on to CalvoroAsyncDataInterface: DataAvailable pops one item from
 * the SecureQueue base, casts it to Dictionary<string, ulong> and hands it to DequeData.
 */
using System;
using System.Collections.Generic;

using GlobalCommunication;
using Calvoro.CBIB.Public;
using Calvoro.CBIB.Public.Data;
using PribeVel.Connection;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class DataEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            try
            {
                // If Pop, the cast or DequeData throws, the catch below discards the exception and
                // the item is dropped without notice.
                CalvoroAsyncDataInterface.DequeData((Dictionary<string, ulong>)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
