/*
 * Property classes for a report request tree. Each RequestItem pairs a Request (nad, nid,
 * parameter) with a Response holding a byte count and an Output of titled rows. Each row lists
 * ValueItems with a number format, scaling, type and a BitsRange, which is null when none is
 * given.
 */
using System.Collections.Generic;

namespace Calvoro.CB.SDT.Utils;

public class ReportRequestItems
{
    public List<RequestItem> requestItems { get; set; }
}

public class RequestItem
{
    public Output output { get; set; }
    public Request request { get; set; }
    public Response response { get; set; }
}

public class Output
{
    public List<Row> rows { get; set; }
}

public class Row
{
    public string title { get; set; }
    public string valueFormat { get; set; }
    public string unit { get; set; }
    public List<ValueItem> values { get; set; }
}

public class ValueItem
{
    public string numberFormat { get; set; }
    public double scaling { get; set; }
    public string type { get; set; }
    public BitsRange? bitsRange { get; set; }
}
public struct BitsRange
{
    public int from { get; set; }
    public int to { get; set; }
}

public class Request
{
    public uint nad { get; set; }
    public uint nid { get; set; }
    public uint parameter { get; set; }
}
public class Response
{
    public int bytesCount { get; set; }
}
