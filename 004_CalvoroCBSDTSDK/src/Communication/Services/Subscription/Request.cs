/*
 * Describes one scheduled read: an enum update type, a priority, and the register or frame names
 * that BindingsRegistry binds to that type. The channel constructor keeps only the names whose
 * first run of one or two digits matches a requested channel. Names containing "Second" are
 * matched against that number plus 100. Generation, IsInitializid and Forced are mutable, and the
 * scheduler uses them to pace repeated requests.
 */
using Calvoro.CB.SDT.SDK.Communication.Types;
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
        public int Generation { get; set; }
        public bool IsInitializid { get; private set; }
        public bool Forced { get; set; }

        public Request(T type, RequestPriority priority)
        {
            // The generic constraint cannot require an enum, so the check is made at run time.
            if (!typeof(T).IsEnum) throw new ArgumentException("T must be an enum");

            Priority = priority;
            UpdateType = type;
            RegisterOrFrameNames = BindingsRegistry<T>.GetInstance().GetBinding(type);
            IsInitializid = false;
            Forced = false;
        }

        /// <summary>
        /// Array is sized for every bound signal, then trimmed to the signals that match the
        /// channels.
        /// </summary>
        public Request(T type, Byte[] channels, RequestPriority priority)
        {
            if (!typeof(T).IsEnum) throw new ArgumentException("T must be an enum");

            Priority = priority;
            UpdateType = type;
            string[] validSignals = BindingsRegistry<T>.GetInstance().GetBinding(type);
            // Sized for the worst case, in which every bound name matches, and trimmed after the
            // loop.
            RegisterOrFrameNames = new string[validSignals.Length];
            int count = 0;

            foreach (string signal in validSignals)
            {
                bool isSecond = signal.Contains("Second");
                // Takes the first run of up to two digits, so a name holding "123" yields 12, and
                // a name with no digits is dropped.
                Match match = Regex.Match(signal, @"\d{1,2}");

                if (match.Success)
                {
                    // One or two decimal digits always fit in a byte, so the parse succeeds
                    // whenever the regex matched.
                    if (Byte.TryParse(match.Value, out byte num))
                    {
                        if (isSecond)
                        {
                            // Example: a name holding "7" and "Second" is kept only if channels
                            // contains 107; num is at most 99, so the sum stays within a byte.
                            if (channels.Contains((Byte)(num + 100)))
                            {
                                RegisterOrFrameNames[count] = signal;
                                count++;
                            }
                        }
                        else
                        {
                            if (channels.Contains(num))
                            {
                                RegisterOrFrameNames[count] = signal;
                                count++;
                            }
                        }
                    }
                }
            }
            // Drops the unused tail, leaving exactly count names.
            Array.Resize(ref RegisterOrFrameNames, count);
            IsInitializid = false;
            Forced = false;
        }

        public void MarkAsInitialized()
        {
            IsInitializid = true;
        }

        public override string ToString()
        {
            return string.Format("Type:{0}; RegisterOrFrameNames:(Count:{1});Prioriry:{2}", UpdateType, RegisterOrFrameNames.Length, Priority);
        }
    }
}
