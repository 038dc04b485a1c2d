/*
 * Plain value structs that each hold a name and a value for one report row; BatteryReportData also
 * tags its row with a BatteryDataType, and its constructor sets all three.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    public struct BatteryReportData
    {
        public string Name;
        public string Value { get; set; }
        public BatteryDataType DataType;

        public BatteryReportData(BatteryDataType dataType, string name, string value)
        {
            DataType = dataType;
            Name = name;
            Value = value;
        }
    }

    public struct ReportData
    {
        public string Name;
        public string Value;
        public ReportData(string name, string value) 
        {
            Name = name;
            Value = value;
        }
    }
}
