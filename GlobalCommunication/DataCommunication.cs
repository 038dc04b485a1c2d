namespace GlobalCommunication
{
    public delegate void DataReadyHandler(Dictionary<string, ulong> data);
    public delegate void StatusMsgChangedHandler(string message);
    public delegate void VitalSignsReceivedHandler();

    /// <summary>
    /// The hub through which the links hand data, status messages and vital signs to the host.
    /// </summary>
    public static class DataCommunication
    {
        public static event DataReadyHandler DataReady;
        public static event StatusMsgChangedHandler StatusMsgChanged;
        public static event VitalSignsReceivedHandler VitalSignsReceived;

        public static void DataAvailable(Dictionary<string, ulong> data)
        {
            DataReady?.Invoke(data);
        }

        public static void UpdateStatusMsg(string message)
        {
            StatusMsgChanged?.Invoke(message);
        }

        public static void VitalsReceived()
        {
            VitalSignsReceived?.Invoke();
        }
    }
}
