namespace Calvoro.CB.SDT.SDK
{
    /// <summary>
    /// The version of the framework
    /// </summary>
    public enum FrameworkInterfaceType
    {
        /// <summary>
        /// The first version of the framework
        /// </summary>
        Old,
        /// <summary>
        /// The second major version of the framework
        /// </summary>
        New
    }
}
