/*
 * Builds the tab page for one named view of a configuration device by searching the device's Views
 * folder under the application startup path. Initialize picks a source in fixed priority: a single
 * DLL whose page type is created by reflection, then an XML file named after the view that yields
 * a table page, then any XML file accepted by the old diagnosis loader. Each source goes through a
 * helper that disposes the current Tab and swaps in the new page under tabLocker. The constructor
 * already places a message page there, so Tab is set from the start. Every failure path returns
 * before Initialized is set, so a later call retries.
 */
using GlobalCommunication;
using GlobalUI;
using Calvoro.CB.SDT.Business.OldDiagnosis;
using Calvoro.CB.SDT.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Calvoro.CB.SDT.GUI.BaseTabPage;
namespace Calvoro.CB.SDT.Business;

[Serializable]
[XmlType(AnonymousType = true)]
public class ConfigurationDeviceView : IDisposable
{
    /// <summary>
    /// Read from an XML attribute; it names both the view subfolder and the expected Name.xml file.
    /// </summary>
    [XmlAttribute] public string Name { get; set; }

    private bool Initialized { get; set; }
    private string ConfigurationDeviceName { get; set; }
    private string Param1 { get; set; }
    private string Param2 { get; set; }

    private string Param3 { get; set; }


    [XmlIgnore] public BaseTabPage Tab { get; private set; }


    /// <summary>
    /// Guards every disposal and replacement of Tab, so the old page is disposed and the new one
    /// assigned as one step.
    /// </summary>
    private readonly object tabLocker = new object();
    /// <summary> 
    /// Initializes a new instance of the <see cref="ConfigurationDeviceView"/> class. 
    /// </summary> 
    public ConfigurationDeviceView()
    {
        // Gives the view a placeholder page holding this text, so Tab is not null before
        // Initialize succeeds.
        writeDebugMsgView("An error occurred during initialization of this view.");
    }

    /// <summary>
    /// Disposes any current page, then creates a DataLinkedTabPageAdv showing the message as a
    /// single auto-sized label.
    /// </summary>
    private void writeDebugMsgView(string msg)
    {
        lock (tabLocker)
        {
            if (Tab != null)
            {
                Tab.Dispose();
            }

            Tab = new DataLinkedTabPageAdv();
        }

        var collection = Tab.Controls;

        var label = (new Label()
        { AutoSize = true, Text = msg, BackColor = ControlConstants.WindowColor });
        collection.Add(label);
    }


    /// <summary>
    /// Initializes the view tab from the files found in the device's view folder.
    /// </summary>
    /// <param name="configurationDeviceName">configuration device name.</param>
    /// <param name="param1">parameter 1 received from the command line.</param>
    /// <param name="param2">parameter 2 received from the command line.</param> 
    /// <param name="param3">parameter 3 received from the command line.</param> 
    /// <param name="force">set true is you want to force initializtion each time the page get selected.</param>
    public void Initialize(string configurationDeviceName, string param1, string param2, string param3, bool force)
    {
        // Without force, a view that already loaded successfully is left as is; a failed load
        // never sets Initialized, so it is attempted again.
        if (!force && Initialized)
        {
            return;
        }

        ConfigurationDeviceName = configurationDeviceName;
        Param1 = param1;
        Param2 = param2;
        Param3 = param3;
        // For device "D" and view "V" on Windows this gives StartupPath\Devices\D\Views\V\ with a
        // trailing separator.
        string viewAssemblyPath = Path.Combine(Application.StartupPath, string.Format("Devices{0}{1}{0}Views{0}{2}{0}",
            Path.DirectorySeparatorChar, ConfigurationDeviceName, Name));

        DirectoryInfo viewAssemblyDirectoryInfo = new DirectoryInfo(viewAssemblyPath);

        if (!viewAssemblyDirectoryInfo.Exists)
        {
            var msg = string.Format(
                "Failed to find the path {0} please verify your file system,\\n check that the folder exist.\\n If you recently have installed a new configuration on your system\\n contact the \r\n                                                  Distributer of that package or contact Calvoro A/S",
                viewAssemblyPath);

            // A missing folder replaces the tab with a page showing the path, rather than only
            // writing a trace entry.
            writeDebugMsgView(msg);

            return;
        }

        string viewAssemblyFullName = "";

        FileInfo[] files = viewAssemblyDirectoryInfo.GetFiles("*.dll");
        // Exactly one DLL is used; with none or several, viewAssemblyFullName stays empty and the
        // XML sources are tried instead.
        if (files.Length == 1)
            viewAssemblyFullName = files[0].FullName;
        else if (files.Length > 1)
        {
            Trace.WriteError("Configuration", "Initialize", string.Format("View is not created. There are more then one dll files in the folder {0}.", Name));
        }

        string viewXmlFullName = "";
        // Only a file named exactly after the view counts here; other XML files are left for the
        // old diagnosis search.
        FileInfo[] xmlFiles = viewAssemblyDirectoryInfo.GetFiles(string.Format("{0}.xml", Name));
        if (xmlFiles.Length == 1)
            viewXmlFullName = xmlFiles[0].FullName;

        string viewXmlFullNameOldDiagnosis = viewXmlFullName ?? string.Empty;


        // Old Diagnosis

        if (Directory.Exists(viewAssemblyPath) && viewAssemblyFullName == "" && viewXmlFullName == "")
        {
            DirectoryInfo di = new DirectoryInfo(viewAssemblyPath);

            List<FileInfo> filenames = new List<FileInfo>(di.GetFiles("*.xml"));

            foreach (FileInfo item in filenames)
            {
                try
                {
                    // A file that throws during validation is skipped, and the first file that
                    // loads without throwing is chosen.
                    OldDiagnosisHelper.ValidateAndLoadFromXml(item.FullName);
                    viewXmlFullNameOldDiagnosis = item.FullName;
                    break;
                }
                catch
                {
                    continue;
                }
            }
        }

        if (viewAssemblyFullName == "" && viewXmlFullName == "" && string.IsNullOrEmpty(viewXmlFullNameOldDiagnosis))
        {
            Trace.WriteError(GetType().Name, MethodBase.GetCurrentMethod().Name, string.Format("No files found for {0} view definition", Name));
            return;
        }


        if (viewAssemblyFullName != "")
        {

            // A DLL takes precedence even when XML files are also present.
            if (AddTabFromDll(viewAssemblyFullName) == false)
                return;

            // Passes device, view, devices root, the shared context's write access and user name,
            // and the command-line parameters on to the new page.
            Tab.DeviceName = configurationDeviceName;
            Tab.ViewName = Name;
            Tab.DevicePath = Path.Combine(Application.StartupPath, "Devices");
            Tab.WriteAccess = Context.Instance.WriteAccess;
            Tab.UserName = Context.Instance.UserName;
            Tab.Param1 = param1;
            Tab.Param2 = param2;
            Tab.Param3 = param3;

        }
        else if (viewXmlFullName != "")
        {
            Utils.View view = Utils.View.LoadFromXmlDocument(viewXmlFullName);

            if (AddTabFromXml(view) == false)
                return;

            Tab.DeviceName = configurationDeviceName;
            Tab.ViewName = Name;
            Tab.DevicePath = Path.Combine(Application.StartupPath, "Devices");
            Tab.WriteAccess = Context.Instance.WriteAccess;
            Tab.UserName = Context.Instance.UserName;
            Tab.Param1 = param1;
            Tab.Param2 = param2;
            Tab.Param3 = param3;

            // Only the XML route calls BuildView; a page from a DLL is expected to build its own
            // content.
            Tab.BuildView(view);
        }
        else if (!string.IsNullOrEmpty(viewXmlFullNameOldDiagnosis))
        {
            // Old diagnosis pages get none of the device or parameter properties set above.
            if (AddOldDiagnosisTabFromXml(viewXmlFullNameOldDiagnosis) == false)
                return;
        }

        Initialized = true;
    }

    private bool AddTabFromDll(string filename)
    {
        try
        {
            foreach (Type t in Assembly.LoadFrom(filename).GetTypes())
            { 
              // Compares only the direct base type, so a class that derives from one of these
              // through an intermediate class is not picked.
              if (t.BaseType == typeof(BaseTabPage) || 
              t.BaseType == typeof(DataTabPage) || 
              t.BaseType == typeof(TableTabPageAdv) || 
              t.BaseType == typeof(DataLinkedTabPageAdv) || 
              t.BaseType == typeof(TableTabPage) || 
              t.BaseType == typeof(DataLinkedTabPage))
              {
                // Requires a public parameterless constructor; the first matching type in the
                // assembly wins.
                BaseTabPage tp = (BaseTabPage)Activator.CreateInstance(t);
                
                lock (tabLocker)
                {
                  Tab.Dispose();
                  Tab = tp;
                }
                return true;
              }
            }
        }
        catch (Exception ex)
        {
            // Load, type-enumeration and constructor failures are logged with message and stack
            // trace, and the method returns false.
            Trace.WriteError(GetType().Name, MethodBase.GetCurrentMethod().Name, string.Format("Not able to load \"{0}\" Exception {1} Stacktrace {2}", filename, ex.Message, ex.StackTrace));
        }

        return false;
    }
       

    private bool AddTabFromXml(Utils.View view)
    {
        try
        {
            // At least one of Fields or Table must be present for a table page to be built.
            if (view.Fields == null && view.Table == null)
            {
                Trace.WriteError(GetType().Name, MethodBase.GetCurrentMethod().Name, "Missing <Fields> and/or <Table> definition");
                return false;
            }

            BaseTabPage tabPage;
            // This comparison is case-sensitive, so any other spelling falls through to
            // TableTabPageAdv.
            if (view.ViewType == "ExtendedTableTabPage")
            {
                SubscribtionMode subscribtionMode = SubscribtionMode.Always;
                // Update is parsed ignoring case, with Always as the default when it matches no
                // mode name; a null Update makes the Equals call throw and ends in the catch
                // below.
                if (Enum.TryParse<SubscribtionMode>(view.Update, true, out var mode))
                {
                    subscribtionMode = mode;
                }
                else if (view.Update.Equals("Continuous", StringComparison.InvariantCultureIgnoreCase))
                {
                    subscribtionMode = SubscribtionMode.Continuous;
                }
                tabPage = new ExtendedTableTabPage()
                {
                    ParameterDataType = (GlobalCommunication.DataType)Enum.Parse(typeof(GlobalCommunication.DataType), view.Protocol, true),
                    SubscriptionMode = subscribtionMode
                };
            }
            else
            {
                // Here Enum.Parse throws on an unknown Protocol or Update name, which the catch
                // turns into a logged false.
                tabPage = new TableTabPageAdv()
                {
                    ParameterDataType = (GlobalCommunication.DataType)Enum.Parse(typeof(GlobalCommunication.DataType), view.Protocol, true),
                    SubscriptionMode = (SubscribtionMode)Enum.Parse(typeof(SubscribtionMode), view.Update, true)
                };
            }

            lock (tabLocker)
            {
                Tab.Dispose();
                Tab = tabPage;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not the stack trace.
            Trace.WriteError(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
        }

        return false;
    }

    private bool AddOldDiagnosisTabFromXml(string filename)
    {
        try
        {
            lock (tabLocker)
            {
                Tab.Dispose();
                // The wrapper is given the path of the XML file that passed validation during
                // Initialize.
                Tab = new OldDiagnosis.DiagnosisWrapper(filename);

            }
        }
        catch (Exception)
        {
            // Failures here return false without writing any trace entry.
            return false;
        }
        return true;
    }
    #region IDisposable Members

    const int WM_SETREDRAW = 11;

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

    public void Dispose()
    {
        // Disposes the current page under the same lock used for replacing it.
        lock (tabLocker)
        {
            if (Tab != null)
            {
                Tab.Dispose();
            }
        }
    }

    #endregion
}
