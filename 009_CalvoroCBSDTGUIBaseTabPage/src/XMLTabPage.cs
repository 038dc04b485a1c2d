/*
 * Builds a Windows Forms tab page from a View description. The page gets a header label, then a
 * bordered panel that holds a data panel with one row per field: a caption or a checkbox, a value
 * control, and a Set button when the user may write. The view's enumerations are loaded into
 * Enumerations before the fields are built, because enum fields fill their combo boxes from that
 * lookup. Each field's DisplayEntry is registered in TabControls under its key, and entries that
 * share a key are grouped into one DataEntry. Checkbox toggles and Set buttons then work through
 * those registered entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CustomControls;
using GlobalCommunication;
using GlobalUI;
using Calvoro.CB.SDT.Utils;
using PribeVel;
using View = Calvoro.CB.SDT.Utils.View;

namespace Calvoro.CB.SDT.GUI.BaseTabPage
{
    /// <summary>
    /// Chooses how makeDataField renders a writable field: Enum gets a ComboBox, Hex and Ascii get
    /// "hex:" and "ascii:" prefixes, and every other value gets "dec:".
    /// </summary>
    public enum DisplayTypes
    {
        NotDefined,
        Uint,
        Int16,
        Int32,
        Float,
        Hex,
        Enum,
        Ascii
    }

    public class XMLTabPage : DataLinkedTabPageAdv
    {
        /// <summary>
        /// Row i of the field grid is placed at a y offset of RowHeight * i, and panel heights are
        /// computed from the same value.
        /// </summary>
        protected const int RowHeight = 29;
        /// <summary>
        /// Width given to each table column when the panel width is computed.
        /// </summary>
        protected const int ColumnWidth = 95;
        protected Panel panel;
        protected Panel dataPanel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds only the designer container; the visible controls are created later by BuildView.
        /// </summary>
        public XMLTabPage()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();
        }

        // Build a view
        public override void BuildView(View view)
        {
            // The base class runs first, and it is called even when view is null.
            base.BuildView(view);

            if (view == null)
                return;

            if (view.Enumerations != null)
                foreach (ViewEnumeration e in view.Enumerations)
                {
                    // ToDictionary throws ArgumentException if two items share a Value, so
                    // enumeration values must be unique within each enumeration.
                    Enumerations.Add(e.Name, e.Items.ToDictionary(v => v.Value, v => v.Text));
                }

            // The height is the field count times RowHeight plus 6; for example, 5 fields give 5 *
            // 29 + 6 = 151.
            int valueWidth = 100, panelHeight = (view.Fields == null ? 0 : view.Fields.Length) * RowHeight + 6;
            // If ValueWidth is not a valid integer, TryParse sets valueWidth to 0 rather than
            // keeping the default of 100.
            if (!string.IsNullOrEmpty(view.ValueWidth))
                int.TryParse(view.ValueWidth, out valueWidth);
            // In SubscribtionMode.Value no Set buttons are created, so 205 + valueWidth is enough;
            // otherwise the extra 85 pixels leave room for the button at x = 206 + valueWidth.
            int panelWidth = (SubscriptionMode.Value == SubscribtionMode.Value ? 205 + valueWidth : 290 + valueWidth);

            if (view.Table != null)
                foreach (ViewTable table in view.Table)
                {
                    // Each table adds its rows plus one header row; for example, 3 rows add 4 * 29
                    // = 116.
                    panelHeight += ((table.Rows.Length + 1) * RowHeight);
                    // The width is overwritten by each table, so the last table decides it; for
                    // example, 4 columns give 4 * 95 + 230 = 610.
                    panelWidth = table.Columns.Length * ColumnWidth + 230;
                }

            var str = view.Describtion;
            if (!string.IsNullOrEmpty(view.Version))
                str += " - ver. " + view.Version;
            // The label keeps using its font, so the font is not disposed here.
            var headerLabelFont = new System.Drawing.Font("Microsoft Sans Serif", 10.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            Controls.Add(new Label()
            {
                AutoSize = true,
                BackColor = ControlConstants.WindowColor,
                Location = new Point(3, 8),
                Text = str,
                Font = headerLabelFont
            });
            // The outer panel is 58 pixels taller than the data panel, which leaves space below
            // the fields for the date/time and refresh controls.
            panel = new Panel()
            {
                BackColor = ControlConstants.WindowColor,
                BorderStyle = BorderStyle.FixedSingle,
                Location = new System.Drawing.Point(6, 37),
                Size = new System.Drawing.Size(panelWidth, panelHeight + 58)
            };

            dataPanel = new System.Windows.Forms.Panel()
            {
                BackColor = ControlConstants.WindowColor,
                BorderStyle = BorderStyle.None,
                Location = new System.Drawing.Point(0, 0),
                Size = new System.Drawing.Size(panelWidth, panelHeight)
            };

            Controls.Add(panel);
            panel.Controls.Add(dataPanel);

            if (view.Fields != null)
                AddFields(view, dataPanel, valueWidth);

            // This call is given the outer panel, not dataPanel, so those controls go into the
            // space reserved below the fields.
            AddDateTimeAndRefreshButton(view, panel, valueWidth);

            // Scrolling is turned on when the panel exceeds the page width, or the page height
            // less 30 pixels for the header.
            if (panel.Height > Height - 30 || panel.Width > Width)
                AutoScroll = true;
        }

        /// <summary>
        /// Handles a field's enable checkbox and finds its DataEntry in TabControls by the string
        /// form of the DisplayEntry stored in the checkbox Tag.
        /// </summary>
        protected void ToggleFetchField(object sender, EventArgs e)
        {
            if (!(sender is CheckBox cb))
                return;
            // The entry is disabled first and re-enabled inside the loop only when the box is
            // checked and the entry has at least one view.
            TabControls[cb.Tag.ToString()].Enabled = false;
            foreach (DisplayEntry view in TabControls[cb.Tag.ToString()].Views)
            {
                view.Control.Enabled = cb.Checked;
                if (cb.Checked)
                    TabControls[cb.Tag.ToString()].Enabled = true;
            }

            // When any subscription mode other than the default is active, the subscription is
            // stopped and started again.
            if (SubscriptionMode.Value != default(SubscribtionMode))
            {
                StopSubscribtion();
                StartSubscription(this, EventArgs.Empty);
            }
        }

        // Create a textbox
        protected void makeDataField(bool visible, bool wr, int i, Control panel, string parametername, DisplayEntry disp, int valueWidth)
        {
            // A field is editable only if it has write access, a non-empty key, and no "NotActive"
            // in its key; anything else becomes a read-only label.
            if (wr && !string.IsNullOrEmpty(parametername) && !parametername.Contains("NotActive"))
            {
                if (disp.DisplayType == DisplayTypes.Enum)
                {
                    ComboBox input = new ComboBox
                    {
                        Location = new Point(200, 5 + RowHeight * i),
                        Width = valueWidth,
                        Tag = disp,
                        Text = disp.Value,
                        Visible = visible
                    };
                    input.Items.AddRange(Enumerations[disp.EnumerationKey].Values.ToArray());
                    // Selecting index 0 replaces the Text set above, and it throws
                    // ArgumentOutOfRangeException if the enumeration has no items.
                    input.SelectedIndex = 0;
                    panel.Controls.Add(input);
                    // The value is handled when the drop-down closes, not on every change of
                    // selection.
                    input.DropDownClosed += SelectChanged;
                    disp.Control = input;
                }
                else
                {
                    // The prefix label spans x = 172 to 200, so it ends where the input box
                    // begins.
                    Label label = new Label
                    {
                        Location = new Point(172, 7 + RowHeight * i),
                        Tag = disp,
                        Text = disp.DisplayType == DisplayTypes.Hex ? "hex:" : disp.DisplayType == DisplayTypes.Ascii ? "ascii:" : "dec:",
                        Visible = visible,
                        Width = 28,
                        ForeColor = Color.DarkGray
                    };

                    TextBox input = new TextBox
                    {
                        Location = new Point(200, 5 + RowHeight * i),
                        Tag = disp,
                        Text = disp.Value,
                        TextAlign = HorizontalAlignment.Right,
                        Visible = visible,
                        Width = valueWidth
                    };

                    input.KeyPress += TextBoxKeyPress;
                    panel.Controls.Add(label);
                    panel.Controls.Add(input);
                    disp.Control = input;
                }
            }
            else
            {
                Label label = new Label
                {
                    AutoEllipsis = true,
                    AutoSize = false,
                    BackColor = ControlConstants.WindowColor,
                    Location = new Point(200, 8 + RowHeight * i),
                    Size = new Size(valueWidth, 23),
                    Tag = disp,
                    Text = disp.Value,
                    TextAlign = ContentAlignment.MiddleRight
                };
                panel.Controls.Add(label);
                // A label without a key shows static text and is never bound to disp.Control.
                if (!string.IsNullOrEmpty(parametername))
                    disp.Control = label;
            }
        }

        /// <summary>
        /// Writes one field; an empty input is ignored.
        /// </summary>
        protected void SetParameter(object sender, EventArgs e)
        {
            if (!(sender is CustomButton b))
                return;
            DisplayEntry disp = (DisplayEntry)b.Tag;
            if (disp.Control.Text.Length == 0)
                return;
            // setList is cleared first so SetParameters sends only this entry and nothing left
            // from an earlier set.
            setList.Clear();
            setList.Add(disp);
            SetParameters();
        }

        // Add fields from the view description of Xml
        private void AddFields(View view, Control panel, int valueWidth)
        {
            for (int i = 0; i < view.Fields.Length; i++)
            {
                var viewField = view.Fields[i];
                string key = MaskHandler.GetKey(viewField.Data);
                // Unless the view is global, the key is prefixed with DeviceName and a dot, so
                // fields of different devices get separate keys.
                if (!view.ViewIsGlobal)
                    key = DeviceName + "." + key;
                var disp = new DisplayEntry(key, viewField, this);
                if (viewField.CanDisable)
                {
                    CheckBox cb = new CheckBox
                    {
                        AutoEllipsis = true,
                        AutoSize = false,
                        Checked = true,
                        Height = 23,
                        TextAlign = ContentAlignment.MiddleLeft,
                        Width = 200,
                        BackColor = ControlConstants.WindowColor,
                        Location = new Point(3, 8 + RowHeight * i),
                        Tag = disp,
                        Text = viewField.Caption
                    };

                    // Captions wider than the checkbox get top padding.
                    if (cb.PreferredSize.Width > cb.Width)
                        cb.Padding = new Padding(0, 3, 0, 0);
                    cb.CheckedChanged += ToggleFetchField;
                    panel.Controls.Add(cb);
                }
                else
                {
                    Label label = new Label
                    {
                        AutoEllipsis = true,
                        AutoSize = false,
                        Height = 23,
                        TextAlign = ContentAlignment.MiddleLeft,
                        Width = 170,
                        BackColor = ControlConstants.WindowColor,
                        Location = new Point(3, 8 + RowHeight * i),
                        Text = viewField.Caption
                    };

                    if (label.PreferredWidth > label.Width)
                        label.Padding = new Padding(0, 5, 0, 0);

                    panel.Controls.Add(label);
                }

                // In SubscribtionMode.Value the view-level check makes the field read-only, but a
                // field-level Access below replaces that result with no check of the mode.
                var write = SubscriptionMode.Value != SubscribtionMode.Value && view.UserHasAccess(this.WriteAccess, UserName, view.Access);
                if (!string.IsNullOrEmpty(viewField.Access))
                    write = view.UserHasAccess(this.WriteAccess, UserName, viewField.Access);

                // A field whose Access is "WriteOnly" is created hidden.
                makeDataField(viewField.Access != "WriteOnly", write, i, panel, key, disp, valueWidth);

                if (write)
                {
                    // The button sits 6 pixels to the right of the value control, which starts at
                    // x = 200.
                    CustomButton button = new CustomButton
                    {
                        BackColor = ControlConstants.ButtonColor,
                        CornerRadius = 10,
                        Location = new Point(206 + valueWidth, 3 + RowHeight * i),
                        Tag = disp,
                        Text = string.IsNullOrEmpty(viewField.WriteButtonCaption) ? "Set" : viewField.WriteButtonCaption
                    };
                    button.Click += SetParameter;
                    panel.Controls.Add(button);
                }
                if (!string.IsNullOrEmpty(key))
                {
                    // Fields that resolve to the same key share one DataEntry, so a single toggle
                    // or update reaches all of their views.
                    if (TabControls.ContainsKey(key))
                    {
                        var p = TabControls[key];
                        p.Views.Add(disp);
                    }
                    else
                    {
                        var p = new DataEntry();
                        p.Views.Add(disp);
                        TabControls.Add(key, p);
                    }
                }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer container before the base class runs its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // XMLTabPage
            //
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
