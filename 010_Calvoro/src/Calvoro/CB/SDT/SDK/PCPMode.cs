namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// Defined the operating modes of the PCP
    /// </summary>
    public enum PCPMode
    {
        /// <summary>
        /// The PCP 1 operating mode
        /// </summary>
        PCP1,
        /// <summary>
        /// The PCP 2 operating mode
        /// </summary>
        PCP2
    }
}
