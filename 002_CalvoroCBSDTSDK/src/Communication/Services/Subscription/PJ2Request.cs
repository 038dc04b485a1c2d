/*
 * Describes one subscription request: an enum update type, its priority, whether it is a command,
 * and the register or frame names bound to that type in BindingsRegistry<T>. Callers track
 * generation, forced and initialized state on the request itself.
 */
using Calvoro.CB.SDT.SDK.Communication.Types;
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public class PJ2Request<T> where T : struct, IConvertible
    {
        public readonly RequestPriority Priority;
        public readonly T UpdateType;
        public readonly string[] RegisterOrFrameNames;
        public readonly bool IsCommand;
        public int Generation { get; set; }
        public bool IsInitializid { get; private set; } 
        public bool Forced { get; set; }

        public PJ2Request(T type, RequestPriority priority, bool isCommand = false)
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enum");
            }

            IsCommand = isCommand;
            Priority = priority;
            UpdateType = type;
            // Resolved once, at construction, from the singleton registry. The binding for the
            // type must be registered before the request is built, or this field is null.
            RegisterOrFrameNames = BindingsRegistry<T>.GetInstance().GetBinding(type);
            IsInitializid = false;
            Forced = false;
        }

        public void MarkAsInitialized()
        {
            IsInitializid = true;
        }

        public override string ToString()
        {
            return $"Type:{UpdateType}; RegisterOrFrameNames:(Count:{RegisterOrFrameNames.Length});Prioriry:{Priority}";
        }
    }
}
