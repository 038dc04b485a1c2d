/*
 * Describes one scheduled read: an enum update type, its priority, and the register or frame names
 * bound to that type in BindingsRegistry. SubscriptionScheduler uses Generation, IsInitializid and
 * Forced to decide on each pass whether to perform the request. The second constructor keeps only
 * the bound names whose embedded number matches one of the given channels.
 */
using Calvoro.CB.SDT.SDK.Communication.Types;
using Calvoro.CB.SDT.SDK.Logging;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Calvoro.CB.SDT.SDK.Communication.Services.Subscription
{
    public class Request<T> where T : struct, IConvertible
    {
        public readonly RequestPriority Priority;
        public readonly T UpdateType;
        public readonly string[] RegisterOrFrameNames;

        /// <summary>
        /// Counts scheduler visits since the last periodic read; SubscriptionScheduler increments
        /// it and resets it.
        /// </summary>
        public int Generation { get; set; }
        public bool IsInitializid { get; private set; }
        public bool Forced { get; set; }

        public Request(T type, RequestPriority priority)
        {
            // The struct and IConvertible constraints do not restrict T to enums, so the check
            // runs at run time and throws ArgumentException.
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException($"{nameof(T)} must be an enum");
            }
            Priority = priority;
            UpdateType = type;
            RegisterOrFrameNames = BindingsRegistry<T>.GetInstance().GetBinding(type);

            IsInitializid = false;
            Forced = false;
        }

        public Request(T type, byte[] channels, RequestPriority priority)
        {
            if (typeof(T).IsEnum == false)
            {
                throw new ArgumentException($"{nameof(T)} must be an enum");
            }
            Priority = priority;
            UpdateType = type;
            // Sized to the bound names, then trimmed to the names that match the channels.
            var names = BindingsRegistry<T>.GetInstance().GetBinding(type);
            RegisterOrFrameNames = new string[names.Length];
            int i = 0;
            foreach (var name in names)
            {
                // Compares the first run of one or two digits with each channel: with the number
                // plus 100 when the name contains "Second", and with the number itself otherwise.
                // With channels {3, 105}, "A3" and "B5Second" are kept and "C7" is dropped. "A123"
                // is read as 12, and a name without digits is always dropped.
                bool isSecond = name.Contains("Second");
                var match = Regex.Match(name, pattern: @"\d{1,2}");
                byte chNum;
                if (match.Success && byte.TryParse(match.Value, out chNum))
                {
                    if (isSecond)
                    {
                        if (channels.Contains((byte)(chNum + 100)))
                        {
                            RegisterOrFrameNames[i] = name;
                            i++;
                        }
                    }
                    else if (channels.Contains(chNum))
                    {
                        RegisterOrFrameNames[i] = name;
                        i++;
                    }
                }
            }
            // Trims the unused tail, so the array holds only the matched names, possibly none.
            Array.Resize(ref RegisterOrFrameNames, i);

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
