/*
 * Collects the results of one subscription: the names to read, whether they are registers or
 * frames, a one-shot flag, the update type, a callback, and dictionaries for received values and
 * errors. ExpectedReadTime allows 700 ms per name plus a base of 5000 ms under Malgorm
 * communication, or 1000 ms otherwise. For example, 10 names give 12000 ms or 8000 ms. The read
 * counts as complete once every name has a key in Accumulator.
 */
using Calvoro.CB.SDT.SDK.Communication.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    internal class SubscriptionAccumulator<U, D>
        where U : struct, IConvertible
        where D : struct, IConvertible
    {
        public readonly Action<U, Dictionary<string, object>> Callback;
        public readonly string[] RegistersOrFrames;
        public readonly GlobalCommunication.DataType DataType;
        public readonly bool OneShot;
        public readonly U UpdateType;
        public Dictionary<string, object> Accumulator;
        public bool SuccessfullyCompleted;
        public readonly TimeSpan ExpectedReadTime;
        public Dictionary<string, string> Errors;

        public SubscriptionAccumulator(U type, string[] registersOrFrames, bool isRegister, bool oneShot, Action<U, Dictionary<string, object>> callback)
        {
            RegistersOrFrames = registersOrFrames;
            DataType = isRegister ? GlobalCommunication.DataType.Register : GlobalCommunication.DataType.Frame;
            Callback = callback;
            OneShot = oneShot;
            UpdateType = type;

            Accumulator = new Dictionary<string, object>();
            Errors = new Dictionary<string, string>();
            // Fixed at construction from the communication type of that moment and the array
            // length; a null array throws here.
            if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Malgorm)ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 5000); 
            else ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 1000);
            SuccessfullyCompleted = false;
        }

        /// <summary>
        /// The same as the constructor above, but it takes the data type directly instead of
        /// deriving it from a flag.
        /// </summary>
        public SubscriptionAccumulator(U type, string[] registersOrFrames, GlobalCommunication.DataType dataType, bool oneShot, Action<U, Dictionary<string, object>> callback)
        {
            RegistersOrFrames = registersOrFrames;
            DataType = dataType;
            Callback = callback;
            OneShot = oneShot;
            UpdateType = type;

            Accumulator = new Dictionary<string, object>();
            Errors = new Dictionary<string, string>();
            if (SDTGlobal.CommunicationType == GlobalCommunication.CommunicationTypeEnum.Malgorm) ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 5000);
            else ExpectedReadTime = TimeSpan.FromMilliseconds(700 * registersOrFrames.Length + 1000);
            SuccessfullyCompleted = false;
        }

        public bool IsAccumulatorFull()
        {
            // Keys beyond the requested names are ignored; an empty name list counts as full at
            // once.
            return RegistersOrFrames.All(i => Accumulator.Keys.Contains(i));
        }
    }
}
