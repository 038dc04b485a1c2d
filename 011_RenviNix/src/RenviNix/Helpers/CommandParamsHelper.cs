using System.Collections.Generic;
using Calvoro.CB.SDT.SDK.Communication.Services.PJ2.Data;

namespace RenviNix.Helpers
{
    /// <summary>
    /// The PJ2 parameters of the external channels (5..12), by the names the configuration and the
    /// tabs use; the PJ2 services turn "N.Name" into NID 34, NAD N and this id. Defined here once
    /// (README "PJ2 parameter ids"); the simulated box uses the same ids. The actuator parameters
    /// are numbered 1000 + their place in Pj2DataType (FeedbackType = 1015, as the configuration
    /// reads it); the identification parameters are the common ones (33..37, 44, 50).
    /// </summary>
    public static class CommandParamsHelper
    {
        public static List<PJ2IdsDescription> Pj2IdList { get; } = new List<PJ2IdsDescription>
        {
            new PJ2IdsDescription(33, "EndProductionWeekYear", 4),
            new PJ2IdsDescription(34, "EndProductionOrderAndSerialNum", 8),
            new PJ2IdsDescription(35, "SoftwareNumber", 4),
            new PJ2IdsDescription(36, "SoftwareMajorRevison", 4),
            new PJ2IdsDescription(37, "SoftwareMinorRevison", 4),
            new PJ2IdsDescription(44, "ComponentTypeIdentification", 4),
            new PJ2IdsDescription(50, "ComponentStatus", 4),
            new PJ2IdsDescription(1001, "MotorCurrentLimitOut", 2),
            new PJ2IdsDescription(1002, "MotorCurrentLimitIn", 2),
            new PJ2IdsDescription(1010, "ActuatorStatus", 2),
            new PJ2IdsDescription(1011, "CurrentPosition", 2),
            new PJ2IdsDescription(1015, "FeedbackType", 2),
            new PJ2IdsDescription(1020, "StatisticsRuntimeOut", 4),
            new PJ2IdsDescription(1021, "StatisticsRuntimeIn", 4),
            new PJ2IdsDescription(1022, "StatisticsWorkOut", 4),
            new PJ2IdsDescription(1023, "StatisticsWorkIn", 4),
            new PJ2IdsDescription(1024, "StatisticsStartsOut", 4),
            new PJ2IdsDescription(1025, "StatisticsStartsIn", 4),
            new PJ2IdsDescription(1026, "StatisticsOverloadsOut", 4),
            new PJ2IdsDescription(1027, "StatisticsOverloadsIn", 4),
            new PJ2IdsDescription(1028, "StatisticsEndstopsOut", 4),
            new PJ2IdsDescription(1029, "StatisticsEndstopsIn", 4),
            new PJ2IdsDescription(1030, "StatisticsReplacements", 4),
            new PJ2IdsDescription(1031, "StatisticsPositionLosts", 4),
            new PJ2IdsDescription(1032, "StatisticsError1", 4),
            new PJ2IdsDescription(1033, "StatisticsError2", 4),
            new PJ2IdsDescription(1034, "StatisticsError3", 4)
        };
    }
}
