/*
 * Passes queued status text on to CalvoroAsyncConnectionInterface: DataAvailable pops one item,
 * casts it to string and calls DequeStatusMsg.
 */
using System;

using GlobalCommunication;
using Calvoro.CBIB.Public;
using PribeVel.Connection;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class StatusMsgEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            try
            {
                // An item that is not a string, or a throwing handler, ends in the empty catch
                // below.
                CalvoroAsyncConnectionInterface.DequeStatusMsg((string)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
