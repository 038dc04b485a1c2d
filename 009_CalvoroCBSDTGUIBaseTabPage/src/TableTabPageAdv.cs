/*
 * Turns each table in a view description into a grid of captions, input fields, enable checkboxes
 * and Set buttons, and writes the shown grids into a PDF report. BuildView hands tables to
 * AddTables, which works out write access per row and per column. It then calls
 * prepareTableDataFields, which creates a field for each cell through makeDataField and registers
 * it in TabControls under its parameter key, and afterwards adds the header controls and Set
 * buttons. Set buttons gather the DisplayEntry objects of their row or column into setList and
 * call SetParameters. Checkbox toggles enable or disable cells and raise a counter that a
 * background timer checks to stop and restart the subscription.
 */
using System.Drawing;
using System.Windows.Forms;
using Calvoro.CB.SDT.Utils;
using Calvoro.CB.SDT.Utils.XML;
using GlobalCommunication;
using GlobalUI;
using CustomControls;
using iText.Layout;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Event;
using iText.Layout.Element;
using txt = iText.Layout;
using System.Threading.Tasks;
using PageSize = iText.Kernel.Geom.PageSize;
using UnitValue = iText.Layout.Properties.UnitValue;
using TextAlignment = iText.Layout.Properties.TextAlignment;
using View = Calvoro.CB.SDT.Utils.View;


namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    public partial class TableTabPageAdv : XMLTabPage
    {
        #region Fields
        /// <summary>
        /// Number of pending restart requests. Toggle handlers increment it and the timer callback
        /// swaps it back to zero, both through Interlocked, because they run on different threads.
        /// </summary>
        private int _restartRequested;
        /// <summary>
        /// Held by RestartTimer_Tick while a restart runs, so overlapping timer callbacks on
        /// thread-pool threads never restart the subscription twice at once.
        /// </summary>
        private readonly object _restartLock = new object();

        #endregion

        #region Constructor

        public TableTabPageAdv()
        {
            InitializeComponent();
            // SubscriptionMode starts as null, but AddTables reads SubscriptionMode.Value, so it
            // must be given a value before BuildView is called for a view with tables. Otherwise
            // Value throws InvalidOperationException.
            ParameterDataType = DataType.UINT8;
            SubscriptionMode = null;
            DeviceName = string.Empty;
            // Due time 0 and period 3000 ms: the first tick fires at once on a thread-pool thread,
            // then every three seconds until Dispose disposes the timer.
            _restartTimer = new System.Threading.Timer(RestartTimer_Tick, null, 0, 3000);

        }

        #endregion

        #region Methods
        /// <summary>
        /// The base class builds the rest of the view. Table grids are added only when the view
        /// describes at least one table.
        /// </summary>
        public override void BuildView(View view)
        {
            base.BuildView(view);
            if (view.Table != null)
                AddTables(view);

        }

        private void RestartTimer_Tick(object state)
        {
            // TryEnter with no timeout returns false at once if another tick still holds the lock,
            // so that tick is skipped rather than queued. Requests raised meanwhile stay in the
            // counter for a later tick.
            if (!System.Threading.Monitor.TryEnter(_restartLock))
                return;
            try
            {
                // Cleared before the restart starts, so toggles made while the restart is
                // running cause another restart on a later tick.
                if (System.Threading.Interlocked.Exchange(ref _restartRequested, 0) > 0)
                {
                    // Runs synchronously inside the lock, so the next tick cannot start a restart
                    // until this one has finished.
                    RestartSubscription();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_restartLock);
            }
        }

        /// <summary>
        /// Blocks the calling thread-pool thread until the stop has finished and then until the
        /// start has finished, so the start never overlaps the stop.
        /// </summary>
        private void RestartSubscription()
        {
            // Stop the subscription and wait for it to finish
            Task.Run(() => StopSubscribtion()).GetAwaiter().GetResult();

            // Start the subscription and wait for it to finish
            Task.Run(() => StartSubscription(this, EventArgs.Empty)).GetAwaiter().GetResult();
        }


        /// <summary>
        /// Picks the control for one cell. With wr true and a parameter name without "NotActive": a
        /// visible Enum entry gets a ComboBox filled from Enumerations[disp.EnumerationKey], and
        /// anything else gets a right-aligned TextBox, hidden when visble is false. In every other
        /// case a read-only 100x23 Label is shown. For example, wr false with key "A.b" gives a
        /// Label linked to disp, while an empty name gives an unlinked Label.
        /// </summary>
        protected void makeDataField(bool visble, bool wr, int col, int row, TableLayoutPanel tableLayoutPanel, string parametername, DisplayEntry disp)
        {
            if (wr && !string.IsNullOrEmpty(parametername) && !parametername.Contains("NotActive"))
            {
                if (visble && disp.DisplayType == DisplayTypes.Enum)
                {
                    var helper = new ComboBox
                    {
                        Text = disp.Value,
                        Tag = disp,
                        Visible = visble
                    };
                    helper.Items.AddRange(Enumerations[disp.EnumerationKey].Values.ToArray());
                    tableLayoutPanel.Controls.Add(helper, col, row);
                    helper.DropDownClosed += SelectChanged;
                    // Linking the control to the DisplayEntry lets the Set and toggle handlers
                    // reach the entry through either the control's Tag or disp.Control.
                    disp.Control = helper;
                }
                else
                {
                    var helper = new TextBox
                    {
                        Tag = disp,
                        Text = disp.Value,
                        TextAlign = HorizontalAlignment.Right,
                        Visible = visble
                    };
                    helper.KeyPress += TextBoxKeyPress;
                    tableLayoutPanel.Controls.Add(helper, col, row);
                    disp.Control = helper;
                }
            }
            else
            {
                var helper = new Label
                {
                    AutoEllipsis = true,
                    AutoSize = false,
                    BackColor = ControlConstants.WindowColor,
                    Size = new Size(100, 23),
                    Tag = disp,
                    Text = disp.Value,
                    TextAlign = ContentAlignment.MiddleRight
                };
                tableLayoutPanel.Controls.Add(helper, col, row);
                if (!string.IsNullOrEmpty(parametername))
                {
                    // A label with no parameter name is only shown and is not linked back to its
                    // DisplayEntry.
                    disp.Control = helper;
                }
            }
        }

        /// <summary>
        /// Fills the data cells of one table, placing cell (row r, col c) at panel position (c+1,
        /// r+1) because row 0 and column 0 hold captions. The arrays are modified through their
        /// elements, and AddTables reads those changes afterwards. A cell with its own Access
        /// overrides the row and column flags. When oneRowWritable is already true, a writable cell
        /// marks its row writable. Otherwise it marks its column and sets oneColWritable, even when
        /// the cell itself is not writable.
        /// </summary>
        private void prepareTableDataFields(View view, ViewTableRow[] rows, ref TableLayoutPanel tableLayoutPanel,
            ref bool[] writableCols, ref bool[] writableRows, ref bool oneColWritable, ref bool oneRowWritable)
        {


            int row = 0;
            foreach (var r in rows)
            {
                // A row that has its own Access is checked again here against the user's write
                // rights only, replacing the flag that AddTables computed for it.
                if (!string.IsNullOrEmpty(r.Access))
                    writableRows[row] = view.UserHasAccess(WriteAccess, UserName, r.Access);
                // Stops at the shorter of the row's cells and the table's columns, so surplus
                // cells get no field.
                for (int col = 0; col < r.Cells.Length && col < writableCols.Length; col++)
                {
                    ViewTableRowCell cell = r.Cells[col];
                    string k = MaskHandler.GetKey(cell.Data);

                    // For non-global views the key is prefixed with the device name, so DeviceName
                    // "D" and key "k" give "D.k". The same key shown for different devices
                    // therefore gets separate TabControls entries.
                    if (!view.ViewIsGlobal)
                    {
                        k = DeviceName + "." + k;
                    }

                    // Without a cell-level Access, a cell is writable when either its row or its
                    // column is.
                    bool writable = writableRows[row] || writableCols[col];
                    if (!string.IsNullOrEmpty(cell.Access))
                    {
                        writable = view.UserHasAccess(WriteAccess, UserName, cell.Access);
                        if (oneRowWritable)
                            writableRows[row] |= writable;
                        else
                        {
                            writableCols[col] |= writable;
                            oneColWritable = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(k))
                    {
                        var disp = new DisplayEntry(k, cell, this);
                        // Cells marked WriteOnly get an invisible control. Positions are shifted
                        // by one past the caption column and caption row.
                        makeDataField(cell.Access != "WriteOnly", writable, col + 1, row + 1, tableLayoutPanel, k, disp);
                        // Cells that show the same key share one DataEntry, whose Views list holds
                        // every DisplayEntry made for that key.
                        if (TabControls.ContainsKey(k))
                        {
                            var dataEntry = TabControls[k];
                            dataEntry.Views.Add(disp);
                        }
                        else
                        {
                            var dataEntry = new DataEntry();
                            dataEntry.Views.Add(disp);
                            TabControls.Add(k, dataEntry);
                        }
                    }

                }
                row++;
            }

        }


        /// <summary>
        /// Builds one TableLayoutPanel per ViewTable, with an extra column for row captions and an
        /// extra row for column captions. The size is 29 px per data row, and 95 px per column plus
        /// 220 px for the caption column. For 3 columns and 4 rows this gives ColumnCount 4,
        /// RowCount 5, Width 505 and Height 116.
        /// </summary>
        private void AddTables(View view)
        {
            foreach (ViewTable viewTable in view.Table)
            {
                bool skip = false;
                var tableLayoutPanel = new TableLayoutPanel
                {
                    CellBorderStyle = TableLayoutPanelCellBorderStyle.Single,
                    ColumnCount = 1 + viewTable.Columns.Length,
                    RowCount = 1 + viewTable.Rows.Length,
                    Height = viewTable.Rows.Length * 29,
                    Location = new Point(3, 3),
                    Width = viewTable.Columns.Length * 95 + 220
                };

                // A row starts writable only when the mode is not Subscribe and the user has write
                // access for the row's Access, or for the view's Access when the row has none.
                bool[] rowwriteable = new bool[viewTable.Rows.Length];
                for (int i = 0; i < rowwriteable.Length; i++)
                {
                    string acc = view.Access;
                    if (!string.IsNullOrEmpty(viewTable.Rows[i].Access))
                        acc = viewTable.Rows[i].Access;

                    rowwriteable[i] = SubscriptionMode.Value != SubscribtionMode.Subscribe && view.UserHasAccess(WriteAccess, UserName, acc);
                }

                // Columns follow the same rule as rows, using each column's Access or falling back
                // to the view's.
                bool[] colwriteable = new bool[viewTable.Columns.Length];
                for (int i = 0; i < colwriteable.Length; i++)
                {
                    string acc = view.Access;
                    if (!string.IsNullOrEmpty(viewTable.Columns[i].Access))
                        acc = viewTable.Columns[i].Access;

                    colwriteable[i] = SubscriptionMode.Value != SubscribtionMode.Subscribe && view.UserHasAccess(WriteAccess, UserName, acc);
                }

                // Corner cell at (0, 0), holding the TopLeft caption or empty text.
                tableLayoutPanel.Controls.Add(new Label
                {
                    AutoSize = true,
                    Text = viewTable.TopLeft != null ? viewTable.TopLeft.Caption : string.Empty,
                    TextAlign = ContentAlignment.MiddleCenter
                }, 0, 0);
                int col = 0;
                foreach (ViewTableColumn column in viewTable.Columns)
                {
                    // When CaptionParameter is set, the caption comes from Parameters if that key
                    // is present. The key is recorded in RequiredParameters with the caption in
                    // use, and only the first recording of a key is kept.
                    string name = column.Caption;
                    if (!string.IsNullOrEmpty(column.CaptionParameter))
                    {
                        if (Parameters.ContainsKey(column.CaptionParameter))
                            name = Parameters[column.CaptionParameter];
                        if (!RequiredParameters.ContainsKey(column.CaptionParameter))
                            RequiredParameters.Add(column.CaptionParameter, name);
                    }

                    // Columns that can be disabled get a checked header checkbox, and unchecking
                    // it disables the cells below it through ToggleFetchColumn.
                    if (column.CanDisable)
                    {
                        var columnCheckBox = new CheckBox
                        {
                            Checked = true,
                            Text = name,
                            TextAlign = ContentAlignment.MiddleCenter
                        };
                        // Adds top padding when the caption is wider than the checkbox, so wrapped
                        // text is not clipped at the top.
                        if (columnCheckBox.PreferredSize.Width > columnCheckBox.Width)
                            columnCheckBox.Padding = new Padding(0, 3, 0, 0);
                        columnCheckBox.CheckedChanged += ToggleFetchColumn;
                        tableLayoutPanel.Controls.Add(columnCheckBox, col + 1, 0);
                    }
                    else
                    {
                        var columnLabel = new Label
                        {

                            Text = name,
                            TextAlign = ContentAlignment.MiddleCenter

                        };
                        if (columnLabel.PreferredWidth > columnLabel.Width)
                            columnLabel.Padding = new Padding(0, 5, 0, 0);
                        tableLayoutPanel.Controls.Add(columnLabel, col + 1, 0);
                    }
                    col += 1;
                }


                var anyRowWritable = false;
                foreach (var a in rowwriteable)
                {
                    anyRowWritable |= a;
                }

                var anyColWrtieable = false;
                foreach (var a in colwriteable)
                {
                    anyColWrtieable |= a;
                }

                // Column Set buttons take precedence: once any column is writable, no row Set
                // buttons are made. The grid then grows by one 95 px column for row buttons, or by
                // one 29 px row for column buttons. For the 3x4 example with a writable column,
                // RowCount becomes 6 and Height becomes 145.
                prepareTableDataFields(view, viewTable.Rows, ref tableLayoutPanel, ref colwriteable, ref rowwriteable, ref anyColWrtieable, ref anyRowWritable);
                if (anyColWrtieable)
                {
                    anyRowWritable = false;
                }

                if (anyRowWritable)
                {
                    tableLayoutPanel.ColumnCount += 1;
                    tableLayoutPanel.Width += 95;
                }
                else
                {
                    if (anyColWrtieable)
                    {
                        tableLayoutPanel.RowCount += 1;
                        tableLayoutPanel.Height += 29;
                    }
                }


                int row = 0;
                //fields rows
                foreach (var r in viewTable.Rows)
                {
                    // A row whose cell count differs from the column count stops caption building
                    // and marks the table to be left out of dataPanel. Its data fields were
                    // already created and registered in prepareTableDataFields.
                    if (r.Cells.Length != viewTable.Columns.Length)
                    {
                        skip = true;
                        break;
                    }
                    string name = r.Caption;
                    if (!string.IsNullOrEmpty(r.CaptionParameter))
                    {
                        if (Parameters.ContainsKey(r.CaptionParameter))
                            name = Parameters[r.CaptionParameter];
                        if (!RequiredParameters.ContainsKey(r.CaptionParameter))
                            RequiredParameters.Add(r.CaptionParameter, name);
                    }

                    // Rows that can be disabled get a checked caption checkbox handled by
                    // ToggleFetchRow. Other rows get a plain left-aligned label, both 200x23 with
                    // ellipsis.
                    if (r.CanDisable)
                    {
                        var rowCheckBox = new CheckBox
                        {
                            AutoEllipsis = true,
                            AutoSize = false,
                            Checked = true,
                            Height = 23,
                            Text = name,
                            TextAlign = ContentAlignment.MiddleLeft,
                            Width = 200
                        };
                        if (rowCheckBox.PreferredSize.Width > Width)
                            rowCheckBox.Padding = new Padding(0, 5, 0, 0);
                        rowCheckBox.CheckedChanged += ToggleFetchRow;
                        tableLayoutPanel.Controls.Add(rowCheckBox, 0, row + 1);
                    }
                    else
                    {
                        var columnLabel = new Label
                        {
                            AutoEllipsis = true,
                            AutoSize = false,
                            Height = 23,
                            Text = name,
                            TextAlign = ContentAlignment.MiddleLeft,
                            Width = 200
                        };
                        if (columnLabel.PreferredWidth > Width)
                            columnLabel.Padding = new Padding(0, 5, 0, 0);
                        tableLayoutPanel.Controls.Add(columnLabel, 0, row + 1);
                    }
                    if (anyRowWritable)
                    {
                        // Row Set buttons go in the extra last column, at index Columns.Length +
                        // 1. If the row gives no WriteButtonCaption, the button reads "Set".
                        if (rowwriteable[row])
                        {
                            var rowButton = new CustomButton
                            {
                                BackColor = ControlConstants.ButtonColor,
                                CornerRadius = 10,
                                Size = new Size(100, 23),

                                Text = string.IsNullOrEmpty(r.WriteButtonCaption) ? "Set" : r.WriteButtonCaption
                            };
                            rowButton.Click += SetRowParameters;
                            tableLayoutPanel.Controls.Add(rowButton, viewTable.Columns.Length + 1, row + 1);

                        }
                    }
                    row += 1;
                }

                if (anyColWrtieable)
                {
                    col = 0;
                    foreach (var c in viewTable.Columns)
                    {
                        // Column Set buttons go in the extra bottom row, at index Rows.Length + 1,
                        // and only under columns flagged writable.
                        if (colwriteable[col])
                        {
                            var colButton = new CustomButton
                            {
                                Size = new Size(100, 23),
                                BackColor = ControlConstants.ButtonColor,
                                CornerRadius = 10,
                                Text = string.IsNullOrEmpty(c.WriteButtonCaption) ? "Set" : c.WriteButtonCaption
                            };
                            colButton.Click += SetColumnParameters;
                            tableLayoutPanel.Controls.Add(colButton, col + 1, viewTable.Rows.Length + 1);

                        }
                        col += 1;
                    }

                }

                // The first style fixes the caption column at 220 px. Percent styles follow, each
                // 100 / ColumnCount, so a 4-column grid gets 25% per entry.
                tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 220F));
                for (int i = 0; i < tableLayoutPanel.ColumnCount; i++)
                {
                    tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F / tableLayoutPanel.ColumnCount));
                }
                // Row heights are split evenly by percentage of RowCount.
                for (int i = 0; i <= tableLayoutPanel.RowCount; i++)
                {
                    tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / tableLayoutPanel.RowCount));
                }

                // A skipped table is never shown, but it still sets the panel sizes below.
                if (!skip)
                {
                    dataPanel.Controls.Add(tableLayoutPanel);
                }
                // The sizes are reset after each table, so they end up matching the last table
                // processed, plus a 10 px margin.
                panel.Width = tableLayoutPanel.Width + 10;
                dataPanel.Width = tableLayoutPanel.Width + 10;
                dataPanel.Height = tableLayoutPanel.Height + 10;
            }
        }

        /// <summary>
        /// Walks up the parent chain from the button to its TableLayoutPanel, then scans every row
        /// of the button's column. Each TextBox with text and each ComboBox contributes its
        /// DisplayEntry to setList once, in top-to-bottom order, before SetParameters runs. Labels,
        /// buttons, checkboxes and empty cells are passed over.
        /// </summary>
        protected void SetColumnParameters(object sender, EventArgs e)
        {
            if (sender is not CustomButton cb) return;
            Control c;
            c = (Control)sender;
            while (c.Parent != null && c.GetType() != typeof(TableLayoutPanel))
                c = c.Parent;

            if (c is not TableLayoutPanel tlpanel) return;

            var col = tlpanel.GetColumn(cb);
            setList.Clear();
            for (var row = 0; row < tlpanel.RowCount; row++)
            {
                try
                {
                    DisplayEntry msg;
                    try
                    {
                        // Any control that is not a TextBox throws into the inner catch, which
                        // tries ComboBox next. Anything else moves on to the next row.
                        if (tlpanel.GetControlFromPosition(col, row) is not TextBox txtBox)
                            throw new Exception("Textbox not found");
                        // Text boxes left empty are not added to setList.
                        if (txtBox.Text.Length == 0)
                            continue;
                        msg = (DisplayEntry)txtBox.Tag;
                    }
                    catch
                    {
                        if (tlpanel.GetControlFromPosition(col, row) is not ComboBox cBox)
                            continue;
                        msg = (DisplayEntry)cBox.Tag;

                    }
                    // Duplicate entries are skipped, so each DisplayEntry is in setList only once.
                    if (!setList.Contains(msg))
                        setList.Add(msg);
                }
                catch (Exception)
                {


                }

            }
            SetParameters();
        }

        /// <summary>
        /// Works like SetColumnParameters but along the button's row. It scans every column from 0,
        /// where the caption label or checkbox is passed over, to the button's own column.
        /// </summary>
        protected void SetRowParameters(object sender, EventArgs e)
        {
            if (sender is not CustomButton cb) return;
            Control c;
            c = (Control)sender;
            while (c.Parent != null && c.GetType() != typeof(TableLayoutPanel))
                c = c.Parent;

            if (c is not TableLayoutPanel tlpanel) return;

            setList.Clear();
            var row = tlpanel.GetRow(cb);
            setList.Clear();
            for (var col = 0; col < tlpanel.ColumnCount; col++)
            {
                try
                {

                    DisplayEntry msg;
                    try
                    {
                        tlpanel.GetControlFromPosition(col, row);
                        if (tlpanel.GetControlFromPosition(col, row) is not TextBox txtBox)
                            throw new Exception("Textbox not found");
                        if (txtBox.Text.Length == 0)
                            continue;
                        msg = (DisplayEntry)txtBox.Tag;
                    }
                    catch
                    {
                        if (tlpanel.GetControlFromPosition(col, row) is not ComboBox cBox)
                            continue;
                        msg = (DisplayEntry)cBox.Tag;

                    }
                    if (!setList.Contains(msg))
                        setList.Add(msg);


                }
                catch (Exception)
                {

                }
            }
            SetParameters();

        }

        /// <summary>
        /// Sets Enabled on every control below the header in the checkbox's column, including a Set
        /// button in the bottom row. For each cell tagged with a DisplayEntry, its DataEntry's
        /// Enabled is recomputed as the OR over all its views. A parameter shown in another row or
        /// table therefore stays enabled while any of its views is enabled. Controls without such a
        /// Tag fail the cast or lookup, and the empty catch swallows this.
        /// </summary>
        protected void ToggleFetchColumn(object sender, EventArgs e)
        {
            if (sender is not CheckBox cb) return;
            Control c;
            c = (Control)sender;
            while (c.Parent != null && c.GetType() != typeof(TableLayoutPanel))
                c = c.Parent;

            if (c is not TableLayoutPanel tlpanel) return;

            var col = tlpanel.GetColumn(cb);
            for (var row = 1; row < tlpanel.RowCount; row++)
            {
                var element = tlpanel.GetControlFromPosition(col, row);
                // An empty cell is skipped. This happens in the bottom button row under a column
                // that has no Set button.
                if (element == null)
                    continue;
                element.Enabled = cb.Checked;
                try
                {
                    var dataEntry = (DisplayEntry)element.Tag;
                    dataEntry.Control.Enabled = cb.Checked;
                    if (TabControls[dataEntry.ParameterKey] != null)
                    {
                        TabControls[dataEntry.ParameterKey].Enabled = false;
                        foreach (DisplayEntry de in TabControls[dataEntry.ParameterKey].Views)
                            TabControls[dataEntry.ParameterKey].Enabled |= de.Control.Enabled;
                    }
                }
                catch { }

            }
            // Only a non-default subscription mode requests a restart. The timer callback carries
            // it out later, so several quick toggles collapse into a single restart.
            if (SubscriptionMode.Value != default(SubscribtionMode))
                System.Threading.Interlocked.Increment(ref _restartRequested); // Mark for restart

        }

        /// <summary>
        /// The row counterpart of ToggleFetchColumn. It starts at column 1 to leave the row's own
        /// checkbox alone, and reaches the row's Set button in the extra last column.
        /// </summary>
        protected void ToggleFetchRow(object sender, EventArgs e)
        {
            if (sender is not CheckBox cb) return;
            Control c;
            c = (Control)sender;
            while (c.Parent != null && c.GetType() != typeof(TableLayoutPanel))
                c = c.Parent;

            if (c is not TableLayoutPanel tlpanel) return;

            var row = tlpanel.GetRow(cb);
            for (var col = 1; col < tlpanel.ColumnCount; col++)
            {
                var element = tlpanel.GetControlFromPosition(col, row);
                if (element == null)
                    continue;
                element.Enabled = cb.Checked;
                try
                {
                    var dataEntry = (DisplayEntry)element.Tag;
                    if (TabControls[dataEntry.ParameterKey] != null)
                    {
                        TabControls[dataEntry.ParameterKey].Enabled = false;
                        dataEntry.Control.Enabled = cb.Checked;
                        foreach (DisplayEntry de in TabControls[dataEntry.ParameterKey].Views)
                            TabControls[dataEntry.ParameterKey].Enabled |= de.Control.Enabled;
                    }
                }
                catch { }

            }
            if (SubscriptionMode.Value != default(SubscribtionMode))
                System.Threading.Interlocked.Increment(ref _restartRequested); // Mark for restart

        }



        /// <summary>
        /// Writes an A4 report with a heading, optional user notes and the DataLastUpdated
        /// timestamp. Then comes a two-column table holding the Text of each top-level control in
        /// dataPanel, filled left to right and wrapped every two controls. Each TableLayoutPanel is
        /// then printed as a table with the same column count.
        /// </summary>
        public override void PrintToPDF(string fileName, string userNotes)
        {
            PageSize pageSize = PageSize.A4;
            using (var writer = new PdfWriter(fileName))
            {
                var pdf = new PdfDocument(writer);
                // The third argument turns off immediate flushing, so laid-out content is held
                // until the document is closed.
                var document = new txt.Document(pdf, pageSize, false);
                document.SetMargins(36, 36, 36, 36); // half-inch margins (72 points = 1 inch)

                // Set document information
                pdf.GetDocumentInfo()
                    .SetTitle("OneConnect™ for Microsoft Windows")
                    .SetSubject("Service Report")
                    .SetAuthor("OneConnect™ for Microsoft Windows")
                    .SetCreator("OneConnect™ for Microsoft Windows")
                    .SetKeywords("Calvoro Service Report");

                // The handler is registered for the END_PAGE event, so it is invoked as each page
                // is finished.
                pdf.AddEventHandler(PdfDocumentEvent.END_PAGE, new HeaderFooterEventHandler());

                // Add header
                var header = new Paragraph("Service Report Generated From " + DeviceName + " View " + ViewName)
                    .SetFontSize(18)
                    .SimulateBold();
                document.Add(header);

                // Add user notes
                if (!string.IsNullOrEmpty(userNotes))
                {
                    var notesHeader = new Paragraph("User Notes")
                        .SetFontSize(14)
                        .SimulateBold();
                    document.Add(notesHeader);

                    var notesParagraph = new Paragraph(userNotes)
                        .SetFontSize(12);
                    document.Add(notesParagraph);
                }

                // Add timestamp
                var timestampHeader = new Paragraph("Data Collected at : " + DataLastUpdated)
                 .SetFontSize(14)
                 .SimulateBold();
                document.Add(timestampHeader);

                if (dataPanel.Controls.Count > 0)
                {
                    var table = new txt.Element.Table(2).UseAllAvailableWidth();
                    table.SetWidth(UnitValue.CreatePercentValue(100));
                    foreach (Control control in dataPanel.Controls)
                    {
                        if (control != null)
                        {
                            table.AddCell(new Cell().Add(new Paragraph(control.Text)));
                        }
                        else
                        {
                            table.AddCell(new Cell().Add(new Paragraph("")));
                        }
                    }

                    document.Add(table);


                    foreach (var control in dataPanel.Controls)
                    {
                        // Only controls whose exact type is TableLayoutPanel are exported as
                        // grids.
                        if (control.GetType() == typeof(TableLayoutPanel))
                        {
                            TableLayoutPanel tableLayoutPanel = (TableLayoutPanel)control;

                            var table1 = new txt.Element.Table(tableLayoutPanel.ColumnCount).UseAllAvailableWidth();
                            table1.SetWidth(UnitValue.CreatePercentValue(100));

                            // Cells are added row by row, which matches how iText fills a table
                            // left to right and wraps after ColumnCount cells. Empty positions get
                            // an empty cell so later cells keep their columns.
                            for (int row = 0; row < tableLayoutPanel.RowCount; row++)
                            {
                                for (int col = 0; col < tableLayoutPanel.ColumnCount; col++)
                                {
                                    var cell = tableLayoutPanel.GetControlFromPosition(col, row);
                                    if (cell != null)
                                    {
                                        table1.AddCell(new Cell().Add(new Paragraph(cell.Text)))
                                            .SetTextAlignment(TextAlignment.LEFT);
                                    }
                                    else
                                    {
                                        table1.AddCell(new Cell().Add(new Paragraph("")))
                                            .SetTextAlignment(TextAlignment.RIGHT);
                                    }
                                }
                            }

                            document.Add(table1);
                        }
                    }
                    
                }

                // Closing the document completes the PDF. The using block then disposes the
                // writer.
                document.Close();

            }


        }

        /// <summary>
        /// Disposes the timer, then detaches this page's handlers from controls inside each table
        /// panel in dataPanel before the container and base class are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer stops further restart ticks from being scheduled.
                _restartTimer?.Dispose();
                foreach (var control in dataPanel.Controls)
                {
                    if (control is TableLayoutPanel)
                    {
                        var TablePanel = control as TableLayoutPanel;
                        foreach (var item in TablePanel.Controls)
                        {
                            if (item is CustomButton)
                                (item as CustomButton).Click -= this.SetColumnParameters;
                            if (item is CheckBox)
                                (item as CheckBox).CheckedChanged -= this.ToggleFetchColumn;
                            if (item is TextBox)
                                (item as TextBox).KeyPress -= this.TextBoxKeyPress;
                            if (item is ComboBox)
                                (item as ComboBox).DropDownClosed -= this.SelectChanged;
                        }

                    }
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Creates the container that Dispose frees when disposing is true.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components;
        private System.Threading.Timer _restartTimer;

        #endregion
    }
}
