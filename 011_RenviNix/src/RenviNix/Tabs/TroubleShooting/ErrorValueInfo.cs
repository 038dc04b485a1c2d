namespace RenviNix.Tabs.TroubleShooting
{
    /// <summary>
    /// One statistics line of the Troubleshooting tab: the value it shows and whether a counter
    /// is shown beside its LED.
    /// </summary>
    public class ErrorValueInfo
    {
        public MELVALINDataValueType StateType { get; set; }

        public bool HasCount { get; set; }
    }
}
