/*
 * Passes queued protocol responses on to CalvoroAsyncConnectionInterface: DataAvailable pops one
 * item, casts it to ResponseType and calls DequeResponse.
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
    internal class ResponseEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            try
            {
                // A failed cast or a throwing handler is swallowed below, so a bad item is lost
                // silently.
                CalvoroAsyncConnectionInterface.DequeResponse((ResponseType)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
