using System;

using GlobalCommunication;
using Calvoro.CBIB.Public;

namespace PribeVel
{
    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------
    internal class ProgProgressEventQueue : SecureQueue
    {
        //----------------------------------------------------------------------
        protected override void DataAvailable()
        {
            // Each popped item must be a progress in percent; a failed cast or a handler exception
            // drops that item.
            try
            {
                CalvoroProgInterface.DequeProgProgressEvent((int)Pop());
            }
            catch (Exception /*e*/) { }
        }
    }
}
