/*
 * Turns a LiftDataValueType into string keys: TypeToRegister gives a register name, which for the
 * statistics counters includes a channel number, and TypeToId gives a statistics identifier that
 * has no channel. Any type without a case in a switch yields an empty string, so callers must
 * treat "" as "no mapping".
 */
namespace Lift.Helpers {
    public static class DataTypeConverter {
        /// <summary>
        /// Each of the eight In/Out counters puts the channel number after "CH". For example,
        /// WorkIn with actNum 3 gives "CH3WorkIn" and OverloadOut with actNum 1 gives
        /// "CH1OverloadsOut". The cases after these ignore actNum.
        /// </summary>
        public static string TypeToRegister(LiftDataValueType type, int actNum) {
            switch (type) {
                case LiftDataValueType.WorkIn:
                    return "CH" + actNum + "WorkIn";
                case LiftDataValueType.WorkOut:
                    return "CH" + actNum + "WorkOut";
                case LiftDataValueType.OverloadIn:
                    return "CH" + actNum + "OverloadsIn";
                case LiftDataValueType.OverloadOut:
                    return "CH" + actNum + "OverloadsOut";
                case LiftDataValueType.ActivationIn:
                    return "CH" + actNum + "ActivationsIn";
                case LiftDataValueType.ActivationOut:
                    return "CH" + actNum + "ActivationsOut";
                case LiftDataValueType.AccDurationIn:
                    return "CH" + actNum + "AccTimeIn";
                case LiftDataValueType.AccDurationOut:
                    return "CH" + actNum + "AccTimeOut";

                // The register name here is the enum member's own name, so renaming these members
                // changes which register they address.
                case LiftDataValueType.CyclesBetweenService:
                    return LiftDataValueType.CyclesBetweenService.ToString();
                case LiftDataValueType.DaysBetweenService:
                    return LiftDataValueType.DaysBetweenService.ToString();

                // Each advanced-learn limit names a fixed pair of channels in its register, so
                // actNum plays no part.
                case LiftDataValueType.AdvLearnCutOffLimit12:
                    return "AdvLearnCurrent_1_2";
                case LiftDataValueType.AdvLearnCutOffLimit34:
                    return "AdvLearnCurrent_3_4";
                case LiftDataValueType.AdvLearnCutOffLimit56:
                    return "AdvLearnCurrent_5_6";
                case LiftDataValueType.AdvLearnCutOffLimit78:
                    return "AdvLearnCurrent_7_8";
                case LiftDataValueType.StandardLearnCutOffLimit:
                    return "SimpleLearnСurrent";
            }
            // Reached for every type without a case above, including the actuator error counters,
            // which only TypeToId maps.
            return "";
        }

        /// <summary>
        /// Activation types map to "Starts" ids and AccDuration types map to "Runtime" ids, which
        /// differs from the register names above.
        /// </summary>
        public static string TypeToId(LiftDataValueType type) {
            switch (type) {
                case LiftDataValueType.WorkIn:
                    return "StatisticsWorkIn";
                case LiftDataValueType.WorkOut:
                    return "StatisticsWorkOut";
                case LiftDataValueType.OverloadIn:
                    return "StatisticsOverloadsIn";
                case LiftDataValueType.OverloadOut:
                    return "StatisticsOverloadsOut";
                case LiftDataValueType.ActivationIn:
                    return "StatisticsStartsIn";
                case LiftDataValueType.ActivationOut:
                    return "StatisticsStartsOut";
                case LiftDataValueType.AccDurationIn:
                    return "StatisticsRuntimeIn";
                case LiftDataValueType.AccDurationOut:
                    return "StatisticsRuntimeOut";
                case LiftDataValueType.ActuatorError1Count:
                    return "StatisticsError1";
                case LiftDataValueType.ActuatorError2Count:
                    return "StatisticsError2";
                case LiftDataValueType.ActuatorError3Count:
                    return "StatisticsError3";
            }
            return "";
        }
    }
}
