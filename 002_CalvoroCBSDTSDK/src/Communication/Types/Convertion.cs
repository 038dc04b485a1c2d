/*
 * Wraps a function that turns a number and a raw 32-bit value into a T, and records typeof(T) so
 * callers can pick the matching cast.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Communication.Types
{
    public class Convertion<T> : IConvertion where T : struct
    {
        public Type Type { get; private set; }
        private Func<uint, uint, T> _convertionAction = null;

        public Convertion(Func<uint, uint, T> action)
        {
            Type = typeof(T);
            _convertionAction = action;
        }

        public T Execute(uint num, uint value)
        {
            return _convertionAction(num, value);
        }
    }
}
