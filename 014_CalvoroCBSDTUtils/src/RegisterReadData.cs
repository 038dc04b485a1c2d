/*
 * Holds one register read result in read-only fields: nad, register number, description, the value
 * as object, an optional error, and the RequestItem it came from. The shorter constructor leaves
 * Error null, and the longer one chains to it and then sets Error. ToString leaves out Error and
 * the request.
 */
namespace Calvoro.CB.SDT.Utils;

public class RegisterReadData
{
    public readonly uint Nad;
    public readonly uint RegNumber;
    public readonly string Description;
    public RequestItem RequestItem { get; }
    public readonly object Value;
    public readonly string? Error;

    public RegisterReadData(uint nad, uint regNumber, string description, RequestItem requestItem, object value)
    {
        Nad = nad;
        RegNumber = regNumber;
        Description = description;
        Value = value;
        RequestItem = requestItem;
        Error = null;
    }

    public RegisterReadData(uint nad, uint regNumber, string description, RequestItem requestItem, object value, string? error)
        : this(nad, regNumber, description, requestItem, value)
    {
        Error = error;
    }

    public override string ToString()
    {
        return $"Reg:{RegNumber}; Description:{Description}; Value:{Value}";
    }
}
