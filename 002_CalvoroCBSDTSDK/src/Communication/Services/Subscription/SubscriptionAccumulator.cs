/*
 * Collects the values returned for one subscription request, keyed by register or frame name. It
 * also holds per-name errors, the callback to hand the values to, and a read-time budget. The two
 * constructors set the same fields; one takes the data type as a bool and the other takes a
 * DataType directly.
 */
using GlobalCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    class SubscriptionAccumulator<U, D>
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public readonly Action<U, Dictionary<string, object>> Callback;
        public readonly string[] RegistersOrFrames;
        public readonly DataType DataType;
        public readonly bool OneShot;
        public readonly U UpdateType;
        public Dictionary<string, object> Accumulator;
        public bool SuccessfullyCompleted;
        public readonly TimeSpan ExpectedReadTime;
        public Dictionary<string, string> Errors;

        public SubscriptionAccumulator(U type, string[] registersOrFrames, bool isRegister, bool oneShot, Action<U, Dictionary<string, object>> callback)
        {
            RegistersOrFrames = registersOrFrames;
            // true maps to DataType.Register, false to DataType.Frame.
            DataType = isRegister ? DataType.Register : DataType.Frame;
            Callback = callback;
            OneShot = oneShot;
            UpdateType = type;
            Accumulator = new Dictionary<string, object>();
            Errors = new Dictionary<string, string>();

            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.Network)
            {
                // The budget is 700 ms per name plus a fixed margin: 5000 ms over the network,
                // 1000 ms otherwise. Three names over the network give 3 × 700 + 5000 = 7100 ms,
                // and an empty list gets only the margin.
                ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 5000);
            }
            else
            {
                ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 1000);
            }

            SuccessfullyCompleted = false;
        }

        public SubscriptionAccumulator(U type, string[] registersOrFrames, DataType dataType, bool oneShot, Action<U, Dictionary<string, object>> callback)
        {
            RegistersOrFrames = registersOrFrames;
            DataType = dataType;
            Callback = callback;
            OneShot = oneShot;
            UpdateType = type;
            Accumulator = new Dictionary<string, object>();
            Errors = new Dictionary<string, string>();
            
            if (SDTGlobal.CommunicationType == CommunicationTypeEnum.Network)
            {
                ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 5000);
            }
            else
            {
                ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 1000);
            }

            SuccessfullyCompleted = false;
        }

        public bool IsAccumulatorFull()
        {
            // True once every requested name is a key, whatever its value. Extra keys don't
            // matter, and with no names requested it is true at once.
            return RegistersOrFrames.All(i => Accumulator.Keys.Contains(i));
        }
    }
}
