using Calvoro.CB.SDT.GUI.BaseTabPage;
using GlobalCommunication;
using View = Calvoro.CB.SDT.Utils.View;

namespace Calvoro.CB.SDT.Business.OldDiagnosis;

/// <summary>
/// A legacy diagnosis view (see OldDiagnosisHelper), shown as a table view. The host sets no page properties on
/// this page, so device, view and device path come from the file's place: Devices/&lt;Device&gt;/Views/&lt;View&gt;/&lt;file&gt;.xml.
/// </summary>
public class DiagnosisWrapper : TableTabPageAdv
{
    public DiagnosisWrapper(string xmlFile)
    {
        View view = OldDiagnosisHelper.ValidateAndLoadFromXml(xmlFile);
        DirectoryInfo viewFolder = new FileInfo(xmlFile).Directory;
        ViewName = viewFolder.Name;
        DeviceName = viewFolder.Parent.Parent.Name;
        DevicePath = viewFolder.Parent.Parent.Parent.FullName;
        WriteAccess = Context.Instance.WriteAccess;
        UserName = Context.Instance.UserName;
        ParameterDataType = (DataType)Enum.Parse(typeof(DataType), view.Protocol, true);
        SubscriptionMode = (SubscribtionMode)Enum.Parse(typeof(SubscribtionMode), view.Update, true);
        BuildView(view);
    }
}
