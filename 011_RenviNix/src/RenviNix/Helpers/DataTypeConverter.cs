/*
 * The two methods are independent switch tables that turn a statistics value type into a text key.
 * TypeToRegister adds the channel number and TypeToId uses a fixed id, so the caller picks the
 * table that fits the channel.
 */
namespace RenviNix.Helpers
{
    /// <summary>
    /// Names used to write actuator statistics (Lift.Helpers.DataTypeConverter on the MELVALIN
    /// values). TypeToRegister gives the Commands.xml name part of channels 1-4, e.g. actNum 2 with
    /// WorkIn gives "CH2WorkIn"; TypeToId the PJ2 parameter name of channels 5 and up. Types without
    /// a name give an empty string.
    /// </summary>
    public static class DataTypeConverter
    {
        public static string TypeToRegister(MELVALINDataValueType type, int actNum)
        {
            // actNum is pasted into the name unchecked, so 0 or 9 gives "CH0WorkIn" or
            // "CH9WorkIn". The three ActuatorError counts have no case here and fall through to
            // the empty result.
            switch (type)
            {
                case MELVALINDataValueType.WorkIn:
                    return "CH" + actNum + "WorkIn";
                case MELVALINDataValueType.WorkOut:
                    return "CH" + actNum + "WorkOut";
                // Spellings differ from the enum and must be matched exactly: Overload becomes
                // "Overloads", Activation "Activations", AccDuration "AccTime" and EndStops
                // "Endstops" with a lower-case s.
                case MELVALINDataValueType.OverloadIn:
                    return "CH" + actNum + "OverloadsIn";
                case MELVALINDataValueType.OverloadOut:
                    return "CH" + actNum + "OverloadsOut";
                case MELVALINDataValueType.ActivationIn:
                    return "CH" + actNum + "ActivationsIn";
                case MELVALINDataValueType.ActivationOut:
                    return "CH" + actNum + "ActivationsOut";
                case MELVALINDataValueType.AccDurationIn:
                    return "CH" + actNum + "AccTimeIn";
                case MELVALINDataValueType.AccDurationOut:
                    return "CH" + actNum + "AccTimeOut";
                case MELVALINDataValueType.EndStopsIn:
                    return "CH" + actNum + "EndstopsIn";
                case MELVALINDataValueType.EndStopsOut:
                    return "CH" + actNum + "EndstopsOut";
            }
            return "";
        }

        public static string TypeToId(MELVALINDataValueType type)
        {
            // This table differs from the register names as well as in prefix: Activation maps to
            // "Starts" and AccDuration to "Runtime". It is also the only one with the error
            // counts.
            switch (type)
            {
                case MELVALINDataValueType.WorkIn:
                    return "StatisticsWorkIn";
                case MELVALINDataValueType.WorkOut:
                    return "StatisticsWorkOut";
                case MELVALINDataValueType.OverloadIn:
                    return "StatisticsOverloadsIn";
                case MELVALINDataValueType.OverloadOut:
                    return "StatisticsOverloadsOut";
                case MELVALINDataValueType.ActivationIn:
                    return "StatisticsStartsIn";
                case MELVALINDataValueType.ActivationOut:
                    return "StatisticsStartsOut";
                case MELVALINDataValueType.AccDurationIn:
                    return "StatisticsRuntimeIn";
                case MELVALINDataValueType.AccDurationOut:
                    return "StatisticsRuntimeOut";
                case MELVALINDataValueType.EndStopsIn:
                    return "StatisticsEndstopsIn";
                case MELVALINDataValueType.EndStopsOut:
                    return "StatisticsEndstopsOut";
                case MELVALINDataValueType.ActuatorError1Count:
                    return "StatisticsError1";
                case MELVALINDataValueType.ActuatorError2Count:
                    return "StatisticsError2";
                case MELVALINDataValueType.ActuatorError3Count:
                    return "StatisticsError3";
            }
            return "";
        }
    }
}
