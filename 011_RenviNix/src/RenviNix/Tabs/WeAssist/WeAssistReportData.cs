namespace RenviNix.Tabs.WeAssist
{
    /// <summary>
    /// One decoded WeAssist register: the row it belongs to, its name, and value and units as
    /// text ("N/A" when the read failed).
    /// </summary>
    public struct WeAssistReportData
    {
        public string Name;
        public string Value { get; set; }
        public string Units { get; set; }
        public WeAssistDataType DataType;

        public WeAssistReportData(WeAssistDataType dataType, string name, string value, string units)
        {
            DataType = dataType;
            Name = name;
            Value = value;
            Units = units;
        }
    }
}
