/*
 * Carries a changed value as text, with its validity flag, a caller-chosen type tag and the number
 * of the actuator it belongs to.
 */
using System;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ValueChangedEventArgs<DataValueType> : EventArgs
    {
        public string Value { get; set; }
        public bool IsValid { get; set; }
        public DataValueType ValueType { get; set; }
        public uint ActuatorNumber { get; set; }

        public ValueChangedEventArgs(string value, bool isValid, DataValueType type, uint actuatorNum)
        {
            Value = value;
            IsValid = isValid;
            ValueType = type;
            ActuatorNumber = actuatorNum;
        }
    }
}
