using Calvoro.CB.SDT.Utils;
using GlobalCommunication;
using View = Calvoro.CB.SDT.Utils.View;

namespace Calvoro.CB.SDT.Business.OldDiagnosis;

/// <summary>
/// Reads legacy diagnosis view files. No file of the first commit shows the legacy format, so a legacy file is
/// read with the project's one view model (Utils View): an XML file of a view folder, named other than the view,
/// that is a valid View with fields or tables, a known Protocol and a known Update mode.
/// </summary>
public static class OldDiagnosisHelper
{
    /// <summary>
    /// Throws when the file is not such a view.
    /// </summary>
    public static View ValidateAndLoadFromXml(string filename)
    {
        View view = View.LoadFromXmlDocument(filename);
        if (view.Fields == null && view.Table == null)
        {
            throw new InvalidDataException(string.Format("{0} defines no <Fields> and no <Table>", filename));
        }
        Enum.Parse(typeof(DataType), view.Protocol, true);
        Enum.Parse(typeof(SubscribtionMode), view.Update, true);
        return view;
    }
}
