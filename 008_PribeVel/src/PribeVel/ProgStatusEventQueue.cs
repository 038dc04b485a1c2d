using System;

using GlobalCommunication;
using Calvoro.CBIB.Public;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class ProgStatusEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            // Each popped item must be a ProgramStatus; a failed cast or a handler exception drops
            // that item.
            try
            {
                CalvoroProgInterface.DequeProgStatusEvent((CalvoroProgInterface.ProgramStatus)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
