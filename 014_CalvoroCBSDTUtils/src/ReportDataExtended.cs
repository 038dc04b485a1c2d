/*
 * Mutable struct for one report line, holding identifiers, register number, and the name, value
 * and units already as text. The four-argument constructor sets Nid and Nad to 0.
 */
namespace Calvoro.CB.SDT.Utils;

public struct ReportDataExtended
{
    public uint Nid;
    public uint Nad;
    public uint RegNumber;
    public string Name;
    public string Value;
    public string Units;

    public ReportDataExtended(uint nid, uint nad, uint regNum, string name, string value, string units)
    {
        Nid = nid;
        Nad = nad;
        RegNumber = regNum;
        Name = name;
        Value = value;
        Units = units;
    }

    public ReportDataExtended(uint regNum, string name, string value, string units)
    {
        Nid = 0;
        Nad = 0;
        RegNumber = regNum;
        Name = name;
        Value = value;
        Units = units;
    }
}
