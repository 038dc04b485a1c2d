/*
 * Binds a tab page's tagged labels and text boxes to device parameters. It subscribes to their
 * values over the selected transport, shows incoming values and per-parameter errors, writes
 * edited values back to the device, and exports the current values as a PDF report.
 * GetControlsFromViewAuto fills TabControls, keyed by each control's Tag, and both
 * SubscriptionParameters and the PDF table read from that dictionary. StartSubscription sends the
 * active keys, and handleDataReady pushes the returned map into the matching entries.
 * SetParameters, setParametersInt and handleDataReady share updateBeforeSet, so a masked write
 * first fetches fresh values and is then repeated once they arrive.
 */
using GlobalCommunication;
using System.ComponentModel;
using System.Runtime.InteropServices;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Event;
using iText.Layout;
using iText.Layout.Element;
using Calvoro.CB.SDT.Utils;
using CustomControls;
using System.Linq;
using iText.Layout.Properties;
using iText.Kernel.Colors;

namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    public class DataLinkedTabPageAdv : BaseTabPage
    {
        public const string CurrentTimestampFieldTag = "BaseTabPage.CurrentTimestamp";

        // Suspend Painting functionality
        private const int WmSetRedraw = 11;

        /// <summary>
        /// Win32 interop; the bool wParam is marshalled as the redraw on/off flag for WmSetRedraw.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

        /// <summary>
        /// Created by AddDateTimeAndRefreshButton and null until then, which is why handleDataReady
        /// checks it before writing the time.
        /// </summary>
        private Label labelDataLastUpdated;

        /// <summary>
        /// Holds the last non-empty list computed by the SubscriptionParameters getter, or a value
        /// given to its setter; it is returned only when no TabControls entry currently qualifies.
        /// </summary>
        private string[] subscriptionParameters;
        // Tab controls

        protected readonly Dictionary<string, DataEntry> TabControls = new Dictionary<string, DataEntry>();
        /// <summary>
        /// Entries to be written to the device. Each ParameterKey must exist in TabControls,
        /// because getSetList and setParametersInt index that dictionary directly and would throw
        /// KeyNotFoundException otherwise.
        /// </summary>
        protected List<DisplayEntry> setList = new List<DisplayEntry>();

        /// <summary>
        /// True while a write is waiting for fresh device values. handleDataReady passes it to each
        /// entry's Update and, while it is set, calls setParametersInt again instead of refreshing
        /// the timestamp.
        /// </summary>
        private bool updateBeforeSet = false;

        private IContainer components;
        private ToolTip toolTipGlobal;

        public DataLinkedTabPageAdv()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Places a caption and the timestamp label 40 px above the bottom of the panel.
        /// SubscriptionMode must have a value, since .Value is read directly.
        /// </summary>
        protected void AddDateTimeAndRefreshButton(Utils.View view,Control panel, int valueWidth)
        {
            panel.Controls.Add(new Label { Location = new System.Drawing.Point(5, panel.Height - 40), Text = "Data last updated", BackColor = GlobalUI.ControlConstants.WindowColor });
            labelDataLastUpdated = new Label { Location = new System.Drawing.Point(100, panel.Height - 40), BackColor = GlobalUI.ControlConstants.WindowColor, Tag = CurrentTimestampFieldTag, TextAlign = ContentAlignment.TopRight };
            panel.Controls.Add(labelDataLastUpdated);
            // The refresh button is only needed in non-invasive mode, where handleDataReady stops
            // the subscription after one sample.
            if (SubscriptionMode.Value != SubscribtionMode.NonIvasive)
            {
                return;
            }
            // The button sits 206 px plus the value column width from the left, e.g. valueWidth
            // 100 gives x = 306. The caption falls back to "Refresh" when the view's caption is
            // null or empty.
            var subButton = new CustomButton
            {
                Location = new System.Drawing.Point(206 + valueWidth, panel.Height - 32),
                Text = String.IsNullOrEmpty(view.RefreshButtonCaption) ? "Refresh" : view.RefreshButtonCaption,
                BackColor = GlobalUI.ControlConstants.ButtonColor,
                CornerRadius = 10
            };
            // Each click starts a new subscription, and handleDataReady stops it again after one
            // sample, so every click fetches one fresh sample.
            subButton.Click += StartSubscription;
            panel.Controls.Add(subButton);
            panel.Width = Math.Max(panel.Width, 390); // Min size that displayes time and refresh button 
        }
        /// <summary>
        /// The getter rebuilds the list on every read from entries that are Enabled and whose key
        /// does not contain "NotActive". For example, A (enabled), B (disabled) and C_NotActive
        /// (enabled) give [A]. When nothing qualifies, it falls back to the cached field, which may
        /// be null.
        /// </summary>
        public string[] SubscriptionParameters
        {
            get
            {
                var activeParams = TabControls.Where(kvp => kvp.Value.Enabled && !kvp.Key.Contains("NotActive")).Select(kvp => kvp.Key).ToList();
                if (activeParams.Count != 0)
                {
                    subscriptionParameters = activeParams.ToArray();
                    // Returns a fresh array separate from the cached one, so callers cannot alter
                    // the cache.
                    return activeParams.ToArray();

                }
                return subscriptionParameters;
            }
            // A value set here is only returned while no TabControls entry qualifies; any
            // qualifying entry replaces it on the next read.
            set => subscriptionParameters = value;
        }

        /// <summary>
        /// Does nothing without a mode, with the Reserved data type, or with no active parameters.
        /// The getter rebuilds its list each time it is read here.
        /// </summary>
        protected override void StartSubscription(object sender, EventArgs e)
        {
            if (!SubscriptionMode.HasValue || ParameterDataType == DataType.Reserved || SubscriptionParameters == null || SubscriptionParameters.Length == 0)
            {
                return;
            }
            // Stays NoCommunicationInterface for an unlisted transport, so the default branch ends
            // in StopSubscribtion.
            ParameterResult result = ParameterResult.NoCommunicationInterface;
            // The base step runs before the transport call, and only once the guard above has
            // passed.
            base.StartSubscription(sender, e);
            switch (CommunicationType)
            {
                case CommunicationTypeEnum.USB:
                    result = Calvoro.CBIB.Public.CalvoroAsyncDataInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                    break;
                case CommunicationTypeEnum.LCI:
                    result = LCICommunicationInterface.LCIConnectionInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                    break;
                case CommunicationTypeEnum.BLE:
                    result = LCICommunicationInterface.BLEConnectionInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                    break;
                case CommunicationTypeEnum.RemoteAccess:
                    result = RemoteAcceessCommunication.RemoteAccessInterface.StartSubscribtion(SubscriptionMode.Value, ParameterDataType, SubscriptionParameters);
                    break;
                default:
                    break;
            }

            // Any failed start is undone at once, so no half-open subscription stays registered.
            if (result != ParameterResult.Success)
            {
                StopSubscribtion();
            }
        }

        /// <summary>
        /// Walks the control tree depth-first, recursing before handling each child, so a child's
        /// descendants are registered before the child itself. Several controls sharing one Tag
        /// become several DisplayEntry views under a single DataEntry, so one incoming value
        /// updates all of them.
        /// </summary>
        private void GetControlsFromView(Control control)
        {
            // base case: no children or nothing to do here
            if (control.Controls.Count == 0) { return; }
            foreach (Control child in control.Controls)
            {
                GetControlsFromView(child);
                // The Tag string is the parameter key, so untagged controls cannot be bound.
                if (child.Tag == null) { continue; } // If no tag, no param, so no fun
                // Compares the exact runtime type name, so controls whose type has any other name,
                // including subclasses, are skipped even when tagged.
                if (child.GetType().Name == "Label" || child.GetType().Name == "TextBox")
                {
                    if (!TabControls.ContainsKey(child.Tag.ToString()))
                    { // This control has a tag, but isn't in the dictionary, so add it
                        DataEntry de = new DataEntry();
                        DisplayEntry mask=new DisplayEntry(){Control=child};
                        de.Views.Add(mask);
                        TabControls.Add(child.Tag.ToString(), de);
                    }
                    else
                    { // This control has a tag, but is in the dictionary, so instead append to the controls
                        DataEntry de = TabControls[child.Tag.ToString()];
                        DisplayEntry mask=new DisplayEntry(){Control=child};
                        de.Views.Add(mask);
                    }
                }
            }
        }

        /// <summary>
        /// Clearing first means repeated calls rebuild the map rather than appending duplicate
        /// views.
        /// </summary>
        protected void GetControlsFromViewAuto()
        {
            TabControls.Clear();
            GetControlsFromView(this);
        }

        /// <summary>
        /// Builds an A4 report with title, optional notes, collection time and a two-column table
        /// of values. Closing the layout Document writes the PDF, and the using block then disposes
        /// the writer.
        /// </summary>
        public override void PrintToPDF(string fileName, string userNotes)
        {
            PageSize pdfPageSize = PageSize.A4;
            using (PdfWriter writer = new PdfWriter(fileName))
            {
                PdfDocument pdfDocument = new PdfDocument(writer);
                // The false argument turns off immediate flushing, so content stays in memory
                // until Close.
                Document document = new Document(pdfDocument, pdfPageSize, false); // Page size
                // 36 pt is half an inch on every side.
                document.SetMargins(36, 36, 36, 36); // Standard margins

                pdfDocument.GetDocumentInfo().SetTitle("OneConnect™ for Microsoft Windows")
                                             .SetSubject("Service Report")
                                             .SetAuthor("OneConnect™ for Microsoft Windows")
                                             .SetCreator("OneConnect™ for Microsoft Windows")
                                             .SetKeywords("Calvoro Service Report");

                // Fires at the end of each page so the header and footer are drawn on every page.
                pdfDocument.AddEventHandler(PdfDocumentEvent.END_PAGE, new HeaderFooterEventHandler());

                // Title
                var title = new Paragraph($"Service Report Generated From {DeviceName} View {ViewName}")
                    .SetFontSize(18)
                    .SimulateBold();
                document.Add(title);

                // User notes
                if (!string.IsNullOrEmpty(userNotes))
                {
                    var notesTitle = new Paragraph("User Notes")
                        .SetFontSize(14)
                        .SimulateBold();
                    document.Add(notesTitle);

                    var notesParagraph = new Paragraph(userNotes)
                        .SetFontSize(12);
                    document.Add(notesParagraph);
                }

                // Metadata
                var metadata = new Paragraph($"Data Collected at : {DataLastUpdated.ToString()}")
                    .SetFontSize(14)
                    .SimulateBold();
                document.Add(metadata);

                // Data Section
                Table table = new Table(2).UseAllAvailableWidth();
                // The 85 % width set here replaces the full width set just before.
                table.SetWidth(UnitValue.CreatePercentValue(85f));

                var nameHeaderCell = new Cell().Add(new Paragraph("Name").SimulateBold());
                nameHeaderCell.SetBackgroundColor(ColorConstants.LIGHT_GRAY);
                // Header cells repeat at the top of each page when the table breaks across pages.
                table.AddHeaderCell(nameHeaderCell);

                var valueHeaderCell = new Cell().Add(new Paragraph("Value").SimulateBold());
                valueHeaderCell.SetBackgroundColor(ColorConstants.LIGHT_GRAY);
                table.AddHeaderCell(valueHeaderCell);

                // One row is written for every view of every key, so a key bound to two controls
                // appears twice.
                foreach (var key in TabControls.Keys)
                {
                    if (!key.Contains("NotActive"))
                    {
                        foreach (var mask in TabControls[key].Views)
                        {
                            string keytextTotal = key;
                            // A mask of all ones (ulong.MaxValue) means unmasked. Otherwise the
                            // hex mask is appended with no separator, e.g. key "Speed" with mask
                            // 255 reads "SpeedMasked with: 0xFF".
                            if (mask.ViewMask != ulong.MaxValue)
                            {
                                keytextTotal += "Masked with: 0x" + mask.ViewMask.ToString("X");
                            }
                            table.AddCell(new Cell().Add(new Paragraph(keytextTotal)));
                            table.AddCell(new Cell().Add(new Paragraph(mask.Value)).SetTextAlignment(TextAlignment.RIGHT));
                        }
                    }
                }

                document.Add(table);
                document.Close();
            }

        }

        /// <summary>
        /// Returns one entry per distinct key in setList order, keeping the first occurrence.
        /// SetBigValue is preferred when it is non-empty; otherwise SetValue is used.
        /// </summary>
        protected virtual Dictionary<string, object> getSetList()
        {
            Dictionary<string, object> setParams = new Dictionary<string, object>();
            foreach (var param in setList)
            {
                DataEntry dataEntry = TabControls[param.ParameterKey];
                if (!setParams.ContainsKey(param.ParameterKey))
                {
                    if (!string.IsNullOrEmpty(dataEntry.SetBigValue))
                    {
                        setParams.Add(param.ParameterKey, dataEntry.SetBigValue);
                    }
                    else
                    {
                        setParams.Add(param.ParameterKey, dataEntry.SetValue);
                    }
                }
            }
            return setParams;
        }

        /// <summary>
        /// Colours the edited box to mark it as changed. base.OnKeyPress raises this page's own
        /// KeyPress event with the box's event args.
        /// </summary>
        protected virtual void TextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Simulate base behavior
            base.OnKeyPress(e);
            var tb = (TextBox)sender;
            tb.BackColor = System.Drawing.Color.LightSteelBlue;
        }

        /// <summary>
        /// The sender must be a ComboBox, or the cast throws.
        /// </summary>
        protected virtual void SelectChanged(object sender, EventArgs e)
        {
            var tb = (ComboBox)sender;
            tb.BackColor = System.Drawing.Color.LightSteelBlue;
        }

        /// <summary>
        /// Runs the base handler, and only when the page is the active view does it apply values.
        /// It sets HasData, re-enables painting and invalidates the page whether or not the page is
        /// active.
        /// </summary>
        protected override void handleDataReady(Dictionary<string, ulong> datamap)
        {
            base.handleDataReady(datamap);
            if (ActiveView)
            {
                base.handleDataReady(datamap);
                // Painting stays off until the redraw message at the end, so many label updates
                // show as a single repaint.
                SendMessage(this.Handle, WmSetRedraw, false, 0);
                // Check if any keys are splitted into parts
                Dictionary<string, ulong[]> partMap = new Dictionary<string, ulong[]>();
                foreach (var key in datamap.Keys)
                {
                    // Part keys, error keys and keys that have an error code are skipped here, so
                    // none of them gets a part array.
                    if (key.Contains("_errorCode") || key.Contains("_part") || datamap.Keys.Contains(key + "_errorCode"))
                    {
                        continue;
                    }
                    if (datamap.Keys.Any(x => x.Contains(key + "_part")))
                    {        //Get key and all keys belonging to the part
                        // Gathers every key that extends this key with "_part"; those keys carry
                        // the rest of a value split into several entries.
                        List<string> keysWithParts = datamap.Keys.Where(x => x.Contains(key + "_part")).ToList();
                        // The base value goes at index 0 and part N at index N-1, so parts are
                        // numbered from 2. For example, Temp=5, Temp_part2=7 and Temp_part3=9 give
                        // [5, 7, 9].
                        ulong[] parts = new ulong[keysWithParts.Count + 1];
                        parts[0] = datamap[key];
                        foreach (string keypart in keysWithParts)
                        {
                            if (keypart.Contains("_part"))
                            {
                                int partNumberPos = keypart.IndexOf("_part") + "_part".Length;
                                uint partnumber;
                                if (uint.TryParse(keypart.Substring(partNumberPos), out partnumber))
                                {
                                    parts[partnumber - 1] = datamap[keypart];
                                }
                            }
                        }
                        partMap.Add(key, parts);
                    }
                }
                // Update UI and check for errors
                foreach (string key in datamap.Keys)
                {
                    // Part keys never reach Update on their own; their values arrive inside the
                    // parent's array.
                    if (key.Contains("_part"))
                    { // Filter out parts, they are handled in the parent control
                        continue;
                    }
                    if (key.Contains("_errorCode"))
                    {
                        var errorKey = key.Replace("_errorCode", "");
                        var errorValue = datamap[key];
                        string errorString = string.Empty;
                        // Codes below 16 are named from CommunicationResultEnum, and larger codes
                        // from NegativeResponseCodes.
                        if (errorValue < 16)
                        {
                            errorString = ((CommunicationResultEnum)errorValue).ToString();
                        }
                        else
                        {
                            errorString = ((NegativeResponseCodes)errorValue).ToString();
                        }
                        if (TabControls.ContainsKey(errorKey))
                        {
                            TabControls[errorKey].UpdateWithError(errorString);
                        }
                    }
                    // A key with an error code only shows the error and is not also updated with a
                    // value.
                    if (TabControls.ContainsKey(key) && !datamap.Keys.Contains(key + "_errorCode"))
                    {
                        if (partMap.ContainsKey(key))
                        {
                            TabControls[key].Update(partMap[key], updateBeforeSet);
                        }
                        else
                        {
                            TabControls[key].Update(datamap[key], updateBeforeSet);
                        }
                    }
                }

                // A pending write is repeated only once every key in setList has arrived;
                // otherwise updateBeforeSet stays true and setParametersInt subscribes again.
                if (updateBeforeSet)
                {
                    updateBeforeSet = false;
                    foreach (var param in setList)
                    {
                        if (!datamap.ContainsKey(param.ParameterKey))
                        {
                            updateBeforeSet = true;
                        }
                    }
                    setParametersInt();
                }
                else
                {
                    if (labelDataLastUpdated != null)
                    {
                        // The time is refreshed only for a normal data update, not while a write
                        // is pending.
                        labelDataLastUpdated.Text = DateTime.Now.ToLongTimeString();
                    }
                    if (SubscriptionMode == SubscribtionMode.NonIvasive)
                    {    // Get 1 sample per version of page
                        StopSubscribtion();
                    }
                }
            }
            HasData = true;
            SendMessage(this.Handle, WmSetRedraw, true, 0);
            this.Invalidate(true);
        }

        /// <summary>
        /// Any masked entry in setList makes the write wait for fresh values first, so its unmasked
        /// bits are taken from the device's current state. canIndividualSet is always true here, so
        /// any MaskedSet entry sets the flag.
        /// </summary>
        protected virtual void SetParameters()
        {
            bool canIndividualSet = true;
            updateBeforeSet = false;
            foreach (var param in setList) // Check for masked set
            {
                if (param.MaskedSet)
                {
                    updateBeforeSet |= canIndividualSet;
                }
            }
            setParametersInt();
        }

        /// <summary>
        /// Has two phases. While updateBeforeSet is set, it only subscribes non-invasively to the
        /// keys being written and returns, and handleDataReady calls it again when data arrives.
        /// Otherwise it prepares every entry and performs the write.
        /// </summary>
        private async void setParametersInt()
        {
            bool canIndividualSet = true;
            Dictionary<string, object> setParamsList;

            if (updateBeforeSet)
            {
                setParamsList = getSetList();
                //Start subscribe to get most recent data, or we might overwrite a masked value
                switch (CommunicationType)
                {
                    case CommunicationTypeEnum.USB:
                        // Unlisted transports start nothing, but the method still returns without
                        // writing.
                        Calvoro.CBIB.Public.CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                    case CommunicationTypeEnum.LCI:
                        LCICommunicationInterface.LCIConnectionInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                    case CommunicationTypeEnum.BLE:
                        LCICommunicationInterface.BLEConnectionInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                    case CommunicationTypeEnum.RemoteAccess:
                        RemoteAcceessCommunication.RemoteAccessInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                }
                return;
            }

            foreach (var param in setList)
            {
                // &= on bool does not short-circuit, so PrepareSet runs for every entry even after
                // one fails, and a single failure cancels the whole write.
                canIndividualSet &= param.PrepareSet(TabControls[param.ParameterKey]);
            }
            if (canIndividualSet)
            {
                setParamsList = getSetList();
                switch (CommunicationType)
                {
                    case CommunicationTypeEnum.USB:
                        Dictionary<string, uint> convertedParamList = new Dictionary<string, uint>();
                        foreach (var param in setParamsList)
                        {
                            // Only values that parse as uint are sent over USB; others, such as
                            // "-1" or "0x1F", are silently dropped, while "300" is sent as 300.
                            if (!convertedParamList.ContainsKey(param.Key) && uint.TryParse(param.Value.ToString(), out uint val))
                            {
                                convertedParamList.Add(param.Key, val);
                            }
                        }
                        Calvoro.CBIB.Public.CalvoroAsyncDataInterface.SetParameters(ParameterDataType, convertedParamList);
                        // Subscribing after the write makes handleDataReady show the values the
                        // device actually holds.
                        Calvoro.CBIB.Public.CalvoroAsyncDataInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                    case CommunicationTypeEnum.LCI:
                        var result = await LCICommunicationInterface.LCIConnectionInterface.SetParameters(ParameterDataType, setParamsList);
                        // The awaited result lists each register's outcome; ShowErrors reports any
                        // failures before values are read back.
                        ShowErrors(result);
                        Thread.Sleep(500);
                        LCICommunicationInterface.LCIConnectionInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                    case CommunicationTypeEnum.BLE:
                        var result2 = await LCICommunicationInterface.BLEConnectionInterface.SetParameters(ParameterDataType, setParamsList);
                        ShowErrors(result2);
                        Thread.Sleep(1000);
                        LCICommunicationInterface.BLEConnectionInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                    case CommunicationTypeEnum.RemoteAccess:
                        Thread.Sleep(1000);
                        RemoteAcceessCommunication.RemoteAccessInterface.StartSubscribtion(SubscribtionMode.NonIvasive, ParameterDataType, setParamsList.Keys.ToArray());
                        break;
                }
            }
        }

        /// <summary>
        /// An empty string marks a successful register. All failures are joined into one message,
        /// e.g. "Register A update failed due to Timeout. ", and no box appears when all registers
        /// succeed.
        /// </summary>
        private void ShowErrors(Dictionary<string, string> setResult)
        {
            string messagebox = string.Empty;
            if (setResult.Count > 0)
            {
                foreach (var result in setResult)
                {
                    if (result.Value != string.Empty)
                    {
                        messagebox += $"Register {result.Key} update failed due to {result.Value}. ";
                    }
                }
            }
            if (messagebox != string.Empty)
            {
                MessageBox.Show(messagebox, "Set parameter error", MessageBoxButtons.OK);
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before the base class cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Disposing Support
        /// <summary>
        /// Designer setup: creates the tooltip under the container and sets a default size of
        /// 1060×576.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTipGlobal = new ToolTip(components);
            SuspendLayout();
            // 
            // DataLinkedTabPageAdv
            // 
            Name = "DataLinkedTabPageAdv";
            Size = new Size(1060, 576);
            ResumeLayout(false);

        }
    }
}
