using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Calvoro.CB.SDT.Utils;
using GlobalCommunication;
using GlobalUI;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Kernel.Pdf.Event;
using iText.Layout;
using iText.Kernel.Geom;
using iText.Kernel.Font;
using iText.Layout.Element;
using iText.Layout.Properties;

using static PribeVel.Connection.ConnectionFactory;

namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    using System.Collections.Concurrent;
    using Calvoro.CBIB.Public.Data;

    /// <summary>
    /// The base class for all views
    /// </summary>
    public partial class BaseTabPage : UserControl
    {
        private delegate void DataReadyCallback(Dictionary<string, ulong> datamap);
        private delegate void ResponseReadyCallback(ResponseType type);

        /// <summary>
        /// This delegate is used to tell the parent view when the primary/secondary state has changed
        /// </summary>
        public delegate void OnPrimarySecondaryChanged(Boolean isPrimary);

        /// <summary>
        /// This delegate is used to set a parameter
        /// </summary>
        public delegate void OnSetParameter(DataType type, String param, object value);
        /// <summary>
        /// Value indicating whether this is the primary or secondary view
        /// </summary>
        public static Boolean IsPrimary = true;
        public static readonly Dictionary<String, String> Parameters = new Dictionary<string, string>();

        private Boolean activeView = false;
        /// <summary>
        /// Is the view active in the GUI?
        /// </summary>
        public Boolean ActiveView
        {
            get { return activeView; }
            set
            {
                activeView = value;
                // Turning the view off stops the timer before ending the subscription, so no tick
                // can start a new subscription after it has been stopped. Turning it on marks
                // RefreshOnLoad so the first tick, about one second later, starts a subscription
                // even in non-continuous mode.
                if (!value)
                {
                    timerSubscribe.Enabled = false;
                    StopSubscribtion();
                }
                else
                {
                    timerSubscribe.Enabled = true;
                    RefreshOnLoad = true;
                }

                // Derived views are told of the change only after the timer and subscription state
                // have been updated.
                ViewStateChanged(value);
            }
        }

        public Boolean HasData;

        /// <summary>
        /// The event that is fired when the primary/secondary state has changed
        /// </summary>
        public event OnPrimarySecondaryChanged ViewPrimarySecondaryChanged;

        /// <summary>
        /// Occurs when [set parameter event].
        /// </summary>
        public event OnSetParameter SetParameterEvent;

        /// <summary>
        /// Occurs when the subscription is stopped.
        /// </summary>
        public event EventHandler StopSubscriptionEvent;

        /// <summary>
        /// The enumerations.
        /// </summary>
        public readonly Dictionary<String, Dictionary<String, String>> Enumerations = new Dictionary<String, Dictionary<String, String>>();

        /// <summary>
        /// Gets or sets the time the data was last updated.
        /// </summary>
        /// <value>The time the data was last updated.</value>
        public DateTime DataLastUpdated { get; protected set; }

        /// <summary>
        /// Gets or sets the time out.
        /// </summary>
        /// <value>The time out.</value>
        public static UInt16 TimeOut { get; set; }

        /// <summary>
        /// Defines the datatype for parameter set/get for the view, i.e. integers or strings.
        /// </summary>
        public DataType ParameterDataType { protected get; set; }

        /// <summary>
        /// Gets a value indicating whether [subscription active].
        /// </summary>
        /// <value><c>true</c> if [subscription active]; otherwise, <c>false</c>.</value>
        public Boolean SubscribtionActive { get; set; }

        /// <summary>
        /// Raises the event telling that the primary/secondary state has changed.
        /// </summary>
        /// <param name="isPrimary">if set to <c>true</c> the view is primary.</param>
        protected void PrimarySecondaryChanged(Boolean isPrimary)
        {
            if (ViewPrimarySecondaryChanged != null)
            {
                ViewPrimarySecondaryChanged(isPrimary);
            }
        }

        /// <summary>
        /// Called when the view is activated or deactivated.
        /// </summary>
        /// <param name="active">if set to <c>true</c> the view is active.</param>
        protected virtual void ViewStateChanged(Boolean active)
        {
        }

        #region From SDT downwards

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public String DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the device.
        /// </summary>
        /// <value>The display name of the device.</value>
        public String DeviceDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        public String FwVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [PJ2 defined].
        /// </summary>
        /// <value><c>true</c> if [PJ2 defined]; otherwise, <c>false</c>.</value>
        public Boolean Pj2Defined { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [PJ2 defined2].
        /// </summary>
        /// <value><c>true</c> if [PJ2 defined2]; otherwise, <c>false</c>.</value>
        public Boolean Pj2Defined2 { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [PJ2 defined3].
        /// </summary>
        /// <value><c>true</c> if [PJ2 defined3]; otherwise, <c>false</c>.</value>
        public Boolean Pj2Defined3 { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [PJ2 defined4].
        /// </summary>
        /// <value><c>true</c> if [PJ2 defined4]; otherwise, <c>false</c>.</value>
        public Boolean Pj2Defined4 { get; set; }

        /// <summary>
        /// Gets or sets values indicating whether the external channels are defined.
        /// </summary>
        public Boolean[] ExternalChannelDefined { get; set; }

        /// <summary>
        /// Gets or sets the PJ2 software revision number registers.
        /// The key refers to the register index and the value
        /// is the actual value stored within the register.
        /// This needs to be in the form of a dictionary, because the register indexes can
        /// contain gaps.
        /// </summary>
        public Dictionary<uint, ulong> Pj2SwNumbers { get; set; }

        #endregion From SDT downwards

        /// <summary>
        /// Gets or sets the number of the device.
        /// </summary>
        /// <value>The number of the device.</value>
        public String DeviceNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        public String ViewName { get; set; }

        /// <summary>
        /// Gets or sets the param1 for the device
        /// </summary>
        /// <value>The param1.</value>
        public String Param1 { get; set; }
        /// <summary>
        /// Gets or sets the param2 for the device
        /// </summary>
        /// <value>The param2.</value>
        public String Param2 { get; set; }
        /// <summary>
        /// Gets or sets the param3 for the device
        /// </summary>
        /// <value>The param3.</value>
        public string Param3 { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public String UserName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether write access is granted or not
        /// </summary>
        /// <value><c>true</c> if [write access]; otherwise, <c>false</c>.</value>
        public Boolean WriteAccess { get; set; }

        /// <summary>
        /// Gets or sets the device path.
        /// </summary>
        /// <value>The device path.</value>
        public String DevicePath { get; set; }

        /// <summary>
        /// Gets or sets the DataListener subscription mode.
        /// </summary>
        /// <value>The subscription mode.</value>
        public SubscribtionMode? SubscriptionMode { get; set; }

        /// <summary>
        /// Gets or sets the type of communication used.
        /// </summary>
        /// <value>The type of communication.</value>
        public CommunicationTypeEnum CommunicationType { get; set; }

        /// <summary>
        /// bool telling if the authorization for this user was local or from the cloud
        /// </summary>
        public bool IsLocalAuthorization { get; set; }

        /// <summary>
        /// the User email from the cloud.
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        /// Set true from the GUI if the device doesn't support an authorization class.
        /// </summary>
        public bool AuthorizationNotSupported { get; set; }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>The device id.</value>
        public ulong DeviceId { get; set; }

        protected Boolean RefreshOnLoad = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTabPage"/> class.
        /// </summary>
        public BaseTabPage()
        {
            InitializeComponent();
            // We want to cover and take the full window content area of all the hosting Views
            this.Dock = DockStyle.Fill;

            // Views set and read integer parameters unless they choose another type.
            ParameterDataType = DataType.Uint32;
            SubscriptionMode = null;

            // Default for device name
            DeviceName = String.Empty;

            // Keys are register indexes, which can have gaps, so this is a dictionary rather than
            // an array.
            Pj2SwNumbers = new Dictionary<UInt32, ulong>();
        }

        /// <summary>
        /// Setting up the view
        /// </summary>
        /// <param name="view">The view currently being handled.</param>
        public virtual void BuildView(Calvoro.CB.SDT.Utils.View view)
        {
        }


        /// <summary>
        /// Virtual function for starting a new subscription - updates the subscribing flag
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void StartSubscription(Object sender, EventArgs e)
        {
            // The page itself is the lock object; anything else that locks on this page will
            // contend with these flag updates.
            lock (this)
            {
                SubscribtionActive = true;
            }
        }

        /// <summary>
        /// Signifies the progress of the data read from the device
        /// </summary>
        /// <param name="registerCount"></param>
        protected virtual void handleDataProgress(uint registerCount) {}

        /// <summary>
        /// Signifies that data from the device is available
        /// </summary>
        /// <param name="datamap"></param>
        protected virtual void handleDataReady(Dictionary<string, ulong> datamap) { }

        /// <summary>
        /// Signifies that data from the device is available
        /// </summary>
        /// <param name="datamap"></param>
        protected virtual void handleDataReady(Dictionary<string, String> datamap) { }

        /// <summary>
        /// Signifies that a response was received
        /// </summary>
        /// <param name="type"></param>
        protected virtual void handleResponseReady(ResponseType type) { }


        /// <summary>
        /// Handle the data progress from the device provider
        /// </summary>
        /// <param name="registerCount"></param>
        public void DataProgress(uint registerCount)
        {
            // Progress is not moved to the UI thread here, so handleDataProgress overrides run on
            // whatever thread the provider uses.
            if (activeView)
            {
                this.handleDataProgress(registerCount);
            }

        }

        /// <summary>
        /// Handle that data is available from the device provider
        /// </summary>
        /// <param name="datamap"></param>
        public void DataReady(Dictionary<string, ulong> datamap)
        {
            // Save last update time.
            DataLastUpdated = DateTime.Now;

            // If there is not content in the datamap - skip it
            if ((datamap == null) || (datamap.Keys.Count == 0))
            {
                return;
            }

            if (this.InvokeRequired)
            {
                if (!this.Disposing)
                {
                    try
                    {
                        // When called off the UI thread, the page re-posts itself to the UI thread
                        // without waiting; the second pass then takes the else branch. The empty
                        // catch means a page torn down between the Disposing check and this post
                        // quietly loses the update rather than failing on the caller's thread.
                        BeginInvoke(new DataReadyCallback(DataReady), new object[] { datamap });
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // Data that arrives for an inactive view is dropped rather than kept; the view
                // gets fresh data from the subscription started when it is activated again.
                if (activeView)
                {
                    // Call abstract base method defined in each derived class.
                    SDTLoggerBase.Debug("BaseTabPage -> DataReady: " + datamap.Count);
                    foreach (KeyValuePair<String, ulong> mapPair in datamap)
                    {
                        SDTLoggerBase.Debug(String.Format("BaseTabPage: {0} = {1}", mapPair.Key, mapPair.Value));
                    }
                    this.handleDataReady(datamap);
                }
            }
        }

        /// <summary>
        /// Handle that a response is available from the device provider
        /// </summary>
        /// <param name="type"></param>
        public void ResponseReady(ResponseType type)
        {
            if (this.InvokeRequired)
            {
                if (!this.Disposing)
                {
                    try
                    {
                        // Unlike DataReady, only a disposed page is ignored here; any other
                        // failure to post is passed back to the caller.
                        BeginInvoke(new ResponseReadyCallback(ResponseReady), new object[] { type });
                    }
                    catch (System.ObjectDisposedException)
                    {
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
            else
            {
                // Call abstract base method defined in each derived class.
                this.handleResponseReady(type);
            }
        }

        /// <summary>
        /// New vitals received, handled by primaries that reads vitals regularly
        /// </summary>
        public virtual void VitalsReceived()
        {
        }

        /// <summary>
        /// called when the Openbus connection status is changed
        /// </summary>
        /// <param name="state">new connection state</param>
        public virtual void OpenbusStateChanged(OpenbusConnectionStatus state)
        {
        }

        protected virtual void StopSubscribtion()
        {
            lock (this)
            {
                SubscribtionActive = false;
            }
            // The event is raised outside the lock so handlers that call back into the page cannot
            // deadlock on it.
            StopSubscriptionEvent?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void HandleLoad(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This always returns true; it only raises SetParameterEvent and does not report whether
        /// the device accepted the value. With no subscribers the request is silently dropped.
        /// </summary>
        public virtual Boolean SetParameter(string parameter, uint value)
        {
            InitiateSetParameter(ParameterDataType, parameter, value);

            return true;
        }

        public virtual Boolean SetParameter(string parameter, string value)
        {
            InitiateSetParameter(ParameterDataType, parameter, value);

            return true;
        }

        /// <summary>
        /// The caller picks the data type for this one request instead of using the view's
        /// ParameterDataType.
        /// </summary>
        public virtual Boolean SetParameterDifferentType(DataType type, string parameter, uint value)
        {
            InitiateSetParameter(type, parameter, value);
            return true;
        }

        /// <summary>
        /// Initiates the set parameter by raising the SetParameterEvent.
        /// </summary>
        private void InitiateSetParameter(DataType type, String parameter, uint value)
        {
            SetParameterEvent?.Invoke(type, parameter, value);
        }
        private void InitiateSetParameter(DataType type, String parameter, String value)
        {
            SetParameterEvent?.Invoke(type, parameter, value);
        }

        private void timerSubscribe_Tick(Object sender, EventArgs e)
        {
            // The timer is held off while the tick runs so a slow StartSubscription override
            // cannot have a further tick queued behind it; it is always re-enabled at the end, so
            // a throwing override leaves the timer stopped.
            timerSubscribe.Enabled = false;
            if (activeView)
            {
                // A subscription is restarted on the tick when it has lapsed in continuous mode,
                // or once after activation because RefreshOnLoad is set. With SubscriptionMode
                // null or non-continuous, only that single refresh per activation happens.
                if ((!SubscribtionActive && (SubscriptionMode == SubscribtionMode.Continous)) || RefreshOnLoad)
                {
                    StartSubscription(this, new EventArgs());
                    RefreshOnLoad = false;
                }
            }
            timerSubscribe.Enabled = true;
        }

        /// <summary>
        /// Sets the status - formatted on the gui similar to other statuses
        /// </summary>
        /// <param name="status">The status.</param>
        public void SetStatus(String status)
        {
            PribeVel.Connection.ConnectionFactory.Instance.UpdateStatus(status);
        }

        /// <summary>
        /// Teardowns this instance.
        /// </summary>
        public virtual void Teardown()
        {
            // The flag is cleared directly instead of through ActiveView, so ViewStateChanged is
            // not raised during teardown. Everything is stopped before Dispose so no tick or
            // subscription outlives the page.
            activeView = false;
            timerSubscribe.Stop();
            StopSubscribtion();

            this.StopServices();

            // The page is disposed at the end, so it must not be used after Teardown.
            Dispose();
        }

        protected virtual void StopServices() { }

        /// <summary>
        /// Prints to PDF.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="userNotes">The user notes.</param>
        public virtual void PrintToPDF(string fileName, string userNotes)
        {
            PageSize pageSize = PageSize.A4;

            using (PdfWriter writer = new PdfWriter(fileName))
            {
                    PdfDocument pdf = new PdfDocument(writer);
                    // The last argument turns off immediate flush, so content stays open until
                    // Close.
                    Document document = new Document(pdf, pageSize, false);
                    document.SetMargins(36,36,36,36);
                    pdf.GetDocumentInfo().SetTitle("OneConnect™ for Microsoft Windows").SetSubject("Service Report").SetAuthor("OneConnect™ for Microsoft Windows").SetCreator("OneConnect™ for Microsoft Windows").SetKeywords("Calvoro Service Report");
                    // The handler is registered before any content is added, so every page gets
                    // its header and footer when it is finished.
                    pdf.AddEventHandler(PdfDocumentEvent.END_PAGE, new HeaderFooterEventHandler());
                    Paragraph viewName = new Paragraph("Service Report Generated From " + DeviceName + " View " + ViewName)
                    .SetFont(PdfFontFactory.CreateFont("Helvetica"))
                    .SetFontSize(18);
                    document.Add(viewName);
                    if (!string.IsNullOrEmpty(userNotes))
                    {
                        Paragraph viewNoteHeader = new Paragraph("User Notes")
                        .SetFont(PdfFontFactory.CreateFont("Helvetica"))
                        .SetFontSize(14);
                        document.Add(viewNoteHeader);
                    Paragraph viewNotes = new Paragraph(userNotes)
                          .SetFont(PdfFontFactory.CreateFont("Helvetica"))
                          .SetFontSize(12);

                        document.Add(viewNotes);

                    }
                    else
                    {
                    Paragraph viewNotes = new Paragraph("No data is available for report generation for this view")
                .SetFont(PdfFontFactory.CreateFont("Helvetica"))
                          .SetFontSize(12);

                        document.Add(viewNotes);

                    }
                    // Closing the document also closes the PdfDocument and flushes the file; the
                    // using block then disposes the writer.
                    document.Close();
            }
        }

        /// <summary>
        /// Shows the help.
        /// </summary>
        public virtual void ShowHelp()
        {
            // Help paths are built from DeviceName, so without it there is nothing to look up.
            if (string.IsNullOrEmpty(DeviceName))
            {
                return;
            }
            SetStyle(ControlStyles.Selectable, true);
            this.Focus();
            // The namespace is cleared first so help from an earlier view is not shown when this
            // view has no help file.
            helpProviderView.HelpNamespace = "";

            char separator = System.IO.Path.DirectorySeparatorChar;
            string pdfPath = DevicePath + separator + DeviceName + separator + "Views" + separator + ViewName + separator + "help.pdf";
            string chmPath = DevicePath + separator + DeviceName + separator + "Views" + separator + ViewName + separator + "help.chm";
            // A CHM file wins over a PDF when both are in the view's folder, for example
            // DevicePath\DeviceName\Views\ViewName\help.chm.
            if (File.Exists(chmPath))
            {
                helpProviderView.HelpNamespace = chmPath;
            }
            else if (File.Exists(pdfPath))
            {
                helpProviderView.HelpNamespace = pdfPath;
            }

            if (!string.IsNullOrEmpty(helpProviderView.HelpNamespace))
            {
                // Mono's Help.ShowHelp does nothing, so there the file goes to the desktop's opener.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", "\"" + helpProviderView.HelpNamespace + "\"");
                }
                else
                {
                    Help.ShowHelp(this, helpProviderView.HelpNamespace);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The tick handler is removed before the components, and so the timer, are
                // disposed, so a queued tick cannot reach a disposed page.
                timerSubscribe.Tick -= timerSubscribe_Tick;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// store a type of registers for usage from communication layer. Used if the device does not use the default addresing (i.e. RemoteCommunication and CAN)
        /// </summary>
        public static Dictionary<string, string> RequiredParameters = new Dictionary<string, string>();

        /// <summary>
        /// a Header and footer class for PDF generation
        /// </summary>
        public class HeaderFooterEventHandler : AbstractPdfDocumentEventHandler
        {
            /// <summary>
            /// Override the OnAcceptedEvent method to add headers and footers to each page
            /// </summary>
            protected override void OnAcceptedEvent(AbstractPdfDocumentEvent @event)
            {
                PdfDocumentEvent docEvent = (PdfDocumentEvent)@event;

                PdfDocument pdfDoc = docEvent.GetDocument();
                PdfPage page = docEvent.GetPage();
                var pageSize = page.GetPageSize();

                // Create a Canvas for the page
                PdfCanvas pdfCanvas = new PdfCanvas(page.NewContentStreamBefore(), page.GetResources(), pdfDoc);
                // The canvas draws into a content stream placed before the page's own content, so
                // the header and footer sit beneath the body.
                Canvas canvas = new Canvas(pdfCanvas, pageSize);

                // Add a header
                canvas.SetFontSize(12);
                // The header date is taken when each page ends, so a report written across
                // midnight can carry different dates on different pages.
                canvas.ShowTextAligned("Calvoro Service Report " + DateTime.Now.ToShortDateString(), pageSize.GetWidth() / 2, pageSize.GetTop() - 20, TextAlignment.CENTER);

                // Add a footer
                canvas.ShowTextAligned("Page " + pdfDoc.GetPageNumber(page), pageSize.GetWidth() / 2, pageSize.GetBottom() + 20, TextAlignment.CENTER);

                canvas.Close();
            }
        }
    }

    /// <summary>
    /// contains data set by CB-IB
    /// </summary>
    public class DataEntry
    {
        /// <summary>
        /// The set value either in SI unit or prescaled
        /// </summary>
        public uint SetValue;
        public string SetBigValue;

        /// <summary>
        /// The Value referes to the actual value read from the device.
        /// </summary>
        public ulong Value;
        public ulong[] BigValueArray;

        /// <summary>
        /// a list of displayentries
        /// </summary>
        public List<DisplayEntry> Views = new List<DisplayEntry>();

        /// <summary>
        /// if the value can be set (i.e. min/max has succeeded)
        /// </summary>
        public Boolean Enabled = true;

        public void UpdateWithError(String error)
        {
            foreach (var displayEntry in Views)
            {
                displayEntry.UpdateWithError(error);
            }
        }

        public void Update(ulong value, bool setDataPending)
        {
            // While a set is pending the displays keep showing the value being set, but Value
            // still takes the device reading.
            if(!setDataPending)
            {
                foreach (var displayEntry in Views)
                {
                    displayEntry.Update(value);
                }
            }
            Value = value;
        }

        /// <summary>
        /// This is the array form of Update; it stores into BigValueArray and leaves Value
        /// untouched.
        /// </summary>
        internal void Update(ulong[] value, bool setDataPending)
        {
            if (!setDataPending)
            {
                foreach (var displayEntry in Views)
                {
                    displayEntry.Update(value);
                }
            }
            BigValueArray = value;
        }
    }

}
