namespace RenviNix
{
    using System;

    using Helpers;

    #region Enumeration

    /// <summary>
    /// Indicates the ControlBox status
    /// </summary>
    [Flags]
    public enum ControlBoxStatus : uint
    {
        /// <summary>
        /// Access to parameters for Control box
        /// </summary>
        OnMains = 0x00000001,

        /// <summary>
        /// All kind of battery operation
        /// </summary>
        OnBattery = 0x00000002,

        /// <summary>
        /// Inteligent battery operation i.e. battey supervision
        /// </summary>
        InteligentBattery = 0x00000004,

        /// <summary>
        /// DGF Tripped status o Control box
        /// </summary>
        DCGTripped = 0x0000040,

        /// <summary>
        /// Indicate if short circuit has tripped
        /// </summary>
        ShortCircuitTripped = 0x00000080,

        /// <summary>
        /// Indicates if battery 1 is present
        /// </summary>
        Battery1Present = 0x00000100,

        /// <summary>
        /// Indicates if battery 2 is present
        /// </summary>
        Battery2Present = 0x00000200,

        /// <summary>
        /// Indicates if battery 3 is present
        /// </summary>
        Battery3Present = 0x00000400,

        /// <summary>
        /// Indicates if battery 4 is present
        /// </summary>
        Battery4Present = 0x00000800
    }

    #endregion Enumeration
}
