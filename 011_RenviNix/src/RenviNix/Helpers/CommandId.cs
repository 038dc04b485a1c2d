namespace RenviNix.Helpers
{
    /// <summary>
    /// Command numbers with a meaning of their own. A Commands.xml command with cmd="0x0000" (None)
    /// is not sent: Advanced settings counts it as done.
    /// </summary>
    public static class CommandId
    {
        public const ushort None = 0x0000;
    }
}
