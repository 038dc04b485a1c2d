namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// The Battery types that are used
    /// </summary>
    public enum ConnectedBatteryType
    {
        /// <summary>
        /// The battery is not connected
        /// </summary>
        None = 0,
        /// <summary>
        /// The battery is a unknown type
        /// </summary>
        Unknown = 1,
        /// <summary>
        /// The battery type is Ion1
        /// </summary>
        BA21 = 2,
        /// <summary>
        /// The battery type is Ion2
        /// </summary>
        BA19 = 3,
        /// <summary>
        /// The battery type is 1000 serie
        /// </summary>
        BAL50 = 4,
        /// <summary>
        /// The battery type is Ion30
        /// </summary>
        BA22 = 5
    }
}
