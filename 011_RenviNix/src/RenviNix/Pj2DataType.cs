namespace RenviNix
{
    /// <summary>
    /// MELVALIN data type definition
    /// </summary>
    public enum Pj2DataType
    {
        /// <summary>
        /// type of Overload time out
        /// </summary>
        OverloadTimeout,

        /// <summary>
        /// type of Motor current limit out
        /// </summary>
        MotorCurrentLimitOut,

        /// <summary>
        /// type of Motor current limit in
        /// </summary>
        MotorCurrentLimitIn,

        /// <summary>
        /// type of Stroke length
        /// </summary>
        StrokeLength,

        /// <summary>
        /// type of Motor R
        /// </summary>
        MotorR,

        /// <summary>
        /// type of Motor L
        /// </summary>
        MotorL,

        /// <summary>
        /// type of Motor C
        /// </summary>
        MotorC,

        /// <summary>
        /// type of Pulses per revolution
        /// </summary>
        PulsesPerRevolution,

        /// <summary>
        /// type of Travel pulse revolution
        /// </summary>
        TravelPerRevolution,

        /// <summary>
        /// type of Pos reset at EOS
        /// </summary>
        PosResetAtEos,

        /// <summary>
        /// type of Actuator status
        /// </summary>
        ActuatorStatus,

        /// <summary>
        /// type of Current position
        /// </summary>
        CurrentPosition,

        /// <summary>
        /// type of Speed unloaded
        /// </summary>
        SpeedUnloaded,

        /// <summary>
        /// type of Motor max power
        /// </summary>
        MotorMaxPower,

        /// <summary>
        /// type of Motor max voltage
        /// </summary>
        MotorMaxVoltage,

        /// <summary>
        /// type of Feedback type
        /// </summary>
        FeedbackType,

        /// <summary>
        /// type of Pulse time out
        /// </summary>
        PulseTimeout,

        /// <summary>
        /// type of Actuator configuration
        /// </summary>
        ActuatorConfiguration,

        /// <summary>
        /// type of External temperature
        /// </summary>
        ExternalTemperature,

        /// <summary>
        /// type of MCU temperature
        /// </summary>
        MCUTemperature,

        // Statistics
        /// <summary>
        /// type of out runtime
        /// </summary>
        StatisticsRuntimeOut,

        /// <summary>
        /// type of In runtime
        /// </summary>
        StatisticsRuntimeIn,

        /// <summary>
        /// type of  Out work
        /// </summary>
        StatisticsWorkOut,

        /// <summary>
        /// type of  In work
        /// </summary>
        StatisticsWorkIn,

        /// <summary>
        /// type of  Out starts
        /// </summary>
        StatisticsStartsOut,

        /// <summary>
        /// type of  In starts
        /// </summary>
        StatisticsStartsIn,

        /// <summary>
        /// type of  Out overloads
        /// </summary>
        StatisticsOverloadsOut,

        /// <summary>
        /// type of  In overloads
        /// </summary>
        StatisticsOverloadsIn,

        /// <summary>
        /// type of  Out end stops
        /// </summary>
        StatisticsEndstopsOut,

        /// <summary>
        /// type of  In end stops
        /// </summary>
        StatisticsEndstopsIn,

        /// <summary>
        /// type of  Replacements
        /// </summary>
        StatisticsReplacements,

        /// <summary>
        /// type of  Position losts
        /// </summary>
        StatisticsPositionLosts
    }
}
