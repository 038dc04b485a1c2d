/*
 * Shows one actuator as a title with a troubleshoot icon above a four-row table: a header row of
 * column titles, an IN/OUT sub-header row, an icon row and a value row, with a status graphic and
 * a direction label in column 0. The constructor builds these pieces in a fixed order and then
 * adds one value label per entry of the values list, named by that entry's ToString(). Later,
 * UpdateData and UpdateDataWithError find those labels by name, so each value's ToString() must be
 * unique and must match the keys they receive. Direction and position updates go to the status
 * control and the direction label. Clicks on the troubleshoot icon and changes to the optional
 * check box are passed on as events.
 */
using GlobalUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ActuatorTableInfo<DataValueType> : UserControl
    {
        #region constants
        /// <summary>
        /// Matches the four RowStyles added in InitTablePanel: header, IN/OUT, icon and value rows.
        /// </summary>
        private const int RowCount                          = 4;
        private const int DefaultColumnWidth                = 100;
        private const int HeaderHeight                      = 30;
        /// <summary>
        /// Also used in AddCheckBox as the check box's offset from the control's right edge.
        /// </summary>
        private const int InOutRowHeight                    = 14;
        private const int IconRowHeight                     = 45;
        private const int ValueRowHeight                    = 12;
        private const string DefaultDirectionText           = "IDLE";
        private const string EOSText                        = "EOS";
        private const string PosLostText                    = "POS LOST";
        private const string DirectionText                  = "Direction";
        #endregion

        #region props
        /// <summary>
        /// Created in InitializeTable, and searched by name in UpdateData and UpdateDataWithError.
        /// </summary>
        private FrameLayoutPanel tablePanel;
        private Label directionLabel;
        private ActuatorStatusControl actuatorStatusControl;
        private Label actuatorLabel;
        private List<DataValueType> valueTypeList;
        private PictureBox troubleshootIcon;
        private CheckBox activateCheckBox;
        private ToolTip checkBoxToolTip;
        private System.ComponentModel.IContainer components;
        #endregion

        #region constructor

        /// <summary>
        /// Joined to each icon file name in AddIcons by plain string concatenation, so a directory
        /// path needs its trailing separator for the files to be found.
        /// </summary>
        protected string IconPath { get; set; }
        /// <summary>
        /// Parte a informação das colunas entre "IN" e "OUT".
        /// </summary>
        /// <param name="textList"></param>
        /// <param name="tableIcons"></param>
        /// <param name="values"></param>
        /// <param name="iconPath">É o caminho de acesso de ícones.</param>
        /// <param name="switchOffEnable">Habilita os CheckBox de desligar o gráfico.</param>
        public ActuatorTableInfo(Dictionary<string, TableParams> textList, List<IconTableParams> tableIcons, List<DataValueType> values, string iconPath, bool switchOffEnable = false)
        {
            InitializeComponent();
            IconPath = iconPath;
            // AddTitle must come before UpdateTroubleshootIcon, which reads actuatorLabel.
            // InitializeTable must come before AddValueLabels, which adds labels into tablePanel.
            AddTitle();
            // The value count sets the column count: one column per value, plus column 0 for the
            // status graphic.
            InitializeTable(values.Count, textList, tableIcons);
            valueTypeList = values;
            AddValueLabels(values);
            // Hides the icon and places it from the title's width at this moment; the X position
            // is only recomputed when this method is called again.
            UpdateTroubleshootIcon(false);

            // Runs after the table is built, so the check box is placed against the final Width
            // set in InitTablePanel.
            if(switchOffEnable)
                AddCheckBox();
        }

        private void AddCheckBox()
        {
            activateCheckBox = new Calvoro.CB.SDT.SDK.Controls.BaseControls.CustomCheckBox();
            checkBoxToolTip = new ToolTip();
            activateCheckBox.Checked = true;
            activateCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // For example, a control width of 307 puts the check box at X 293, and the right
            // anchor keeps it there when the control is resized.
            activateCheckBox.Location = new Point(Width - InOutRowHeight, 2);
            activateCheckBox.Text = string.Empty;
            activateCheckBox.CheckedChanged += ActivateCheckBox_CheckedChanged;
            checkBoxToolTip.SetToolTip(activateCheckBox, $"Deactivate read out for current channel");
            Controls.Add(activateCheckBox);
        }

        private void ActivateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The tooltip describes what the next click will do, so its text flips with each state
            // change.
            if (activateCheckBox.Checked) checkBoxToolTip.SetToolTip(activateCheckBox, $"Deactivate read out for current channel");
            else checkBoxToolTip.SetToolTip(activateCheckBox, $"Activate read out for current channel");

            // Subscribers receive the new checked state; true means read-out is active.
            ActuatorCheckBoxChanged?.Invoke(this, new CustomEventArgs<bool>(activateCheckBox.Checked));
        }

        public event EventHandler<CustomEventArgs<bool>> ActuatorCheckBoxChanged;
        #endregion


        #region public methods

        /// <summary>
        /// Nome do atuador selecionado.
        /// </summary>
        public string ActuatorName
        {
            get
            {
                return actuatorLabel.Text;
            }
            set
            {
                // Stored in upper case, so the getter returns the upper-cased text. A null value
                // throws in ToUpper.
                actuatorLabel.Text = value.ToUpper();
            }
        }
        /// <summary>
        /// Set by UpdateDirection, and so also by the two-argument UpdatePosition.
        /// </summary>
        public DirectionStatus CurrentDirectionStatus { get; private set; }
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Atualiza o text do status Direction do atuator.
        /// </summary>
        /// <param name="direction"></param>
        public void UpdateDirection(DirectionStatus direction)
        {
            CurrentDirectionStatus = direction;
            actuatorStatusControl.State = direction;
            // The status control's State is read back as its enum name in upper case and then
            // reduced to "IN", "OUT" or empty. If it reads back as the value just set, OutEos
            // becomes "OUTEOS", then "OUT", and the label shows "EOS OUT".
            string text = GetDirectionTextByState(actuatorStatusControl.State.ToString().ToUpper());

            // The four plain and no-data states show "Direction" plus the side, for example
            // NoDataIn gives "Direction IN".
            if (direction == DirectionStatus.In || direction == DirectionStatus.Out || direction == DirectionStatus.NoDataIn || direction == DirectionStatus.NoDataOut)
            {
                directionLabel.Text = $"{DirectionText} {text}";
            }          
            else if (direction == DirectionStatus.InEos || direction == DirectionStatus.OutEos)
            {
                directionLabel.Text = $"{EOSText} {text}";
            }
            else if(direction == DirectionStatus.PositionLost ||
                    direction == DirectionStatus.PositionLostIn ||
                    direction == DirectionStatus.PositionLostOut ||
                    direction == DirectionStatus.PositionLostEOSIn ||
                    direction == DirectionStatus.PositionLostEOSOut)
            {
                // Every position-lost state shows the same fixed text, whatever its side.
                directionLabel.Text = PosLostText;
            }
            else
            {
                // Any state not listed above shows "IDLE".
                directionLabel.Text = DefaultDirectionText;
            }

            // The label is resized to the width of its new text each time; its height is set to
            // ValueRowHeight (12), not the 17 used when it was created.
            directionLabel.UseCompatibleTextRendering = true;
            using (Graphics g = CreateGraphics())
            {
                SizeF size = g.MeasureString(directionLabel.Text, directionLabel.Font);
                directionLabel.Size = new Size((int)Math.Ceiling(size.Width), ValueRowHeight);
            }

        }

        /// <summary>
        /// Atualiza a posição do atuador e sua direção.
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="position"></param>
        public void UpdatePosition(DirectionStatus direction, double position)
        {
            // The cast truncates toward zero, so 12.9 becomes 12 and -0.5 becomes 0.
            actuatorStatusControl.Position = (int)position;
            UpdateDirection(direction);
        }

        /// <summary>
        /// Atualiza a posição do atuador.
        /// </summary>
        /// <param name="position"></param>
        public void UpdatePosition(double position)
        {
            // Unlike the two-argument overload, this leaves the direction text and
            // CurrentDirectionStatus unchanged.
            actuatorStatusControl.Position = (int)position;
        }

        /// <summary>
        /// Atuliza o label de posição quando acontece um erro na leitura.
        /// </summary>
        /// <param name="error"></param>
        public void UpdatePositionWithError(string error)
        {
            actuatorStatusControl.PositionError = "N/A";
        }

        /// <summary>
        /// Atualiza todos os labels da coluna "IN" e "OUT".
        /// </summary>
        /// <param name="values"></param>
        public void UpdateData(Dictionary<DataValueType, double> values)
        {
            // Keys with no matching label are skipped without any trace output.
            foreach (DataValueType datavalue in values.Keys)
            {
                // Controls.Find searches nested controls by Name; the names come from
                // AddValueLabels. If names are duplicated, only the first match is updated.
                if (tablePanel.Controls.Find(datavalue.ToString(), true).FirstOrDefault() is Label label)
                {
                    // Uses double.ToString() with no format, so the text follows the current
                    // culture and has no fixed number of decimals.
                    label.Text = values[datavalue].ToString();
                    label.UseCompatibleTextRendering = true;
                    // Clears the error tooltip that UpdateDataWithError may have left on this
                    // label.
                    toolTip.SetToolTip(label, "");
                    using (Graphics g = CreateGraphics())
                    {
                        SizeF size = g.MeasureString(label.Text, label.Font);
                        // The width is the measured text rounded up, so 23.2 pixels becomes 24.
                        label.Size = new Size((int)Math.Ceiling(size.Width), ValueRowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Atualiza o ícone de troubleshooting em caso de error no atuador.
        /// </summary>
        /// <param name="show"></param>
        public void UpdateTroubleshootIcon(bool show)
        {
            // Leaves a 20-pixel gap after the title. A title at X 3 that is 120 wide puts the icon
            // at X 143.
            troubleshootIcon.Location = new Point(actuatorLabel.Location.X + actuatorLabel.Width + 20, 3);
            troubleshootIcon.Visible = show;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// "IN" is tested first, so a name containing both strings returns "IN". No match returns
        /// empty, which leaves UpdateDirection with text such as "Direction " and a trailing space.
        /// </summary>
        protected virtual string GetDirectionTextByState(string state)
        {
            if (state.Contains("IN"))
                return "IN";

            if (state.Contains("OUT"))
                return "OUT";

            return string.Empty;
        }

        /// <summary>
        /// Both controls are direct children of this control, placed above the table, which starts
        /// at Y 35.
        /// </summary>
        protected virtual void AddTitle()
        {
            actuatorLabel = new Label();
            actuatorLabel.AutoSize = true;
            actuatorLabel.Font = FontsManager.LatoBold14;
            actuatorLabel.UseCompatibleTextRendering = true;
            actuatorLabel.Location = new Point(3, 2);
            actuatorLabel.Height = actuatorLabel.Height;
            actuatorLabel.Name = "actuatorLabel";
            actuatorLabel.AutoSize = true;
            Controls.Add(actuatorLabel);

            troubleshootIcon = new PictureBox();
            troubleshootIcon.Image = global::Calvoro.CB.SDT.SDK.Properties.Resources.TroubleshootIcon_ON;
            troubleshootIcon.Location = new Point(20, 3);
            troubleshootIcon.Name = "troubleshootIcon";
            troubleshootIcon.Size = new Size(26, 20);
            // AutoSize mode sizes the box to the image, which replaces the 26x20 size set above.
            troubleshootIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            troubleshootIcon.Click += troubleshootIcon_Click; 
            Controls.Add(troubleshootIcon);
        }

        private void troubleshootIcon_Click(object sender, EventArgs e)
        {
            TroubleshootClick?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler TroubleshootClick;

        protected virtual void InitializeTable(int valueCount, Dictionary<string, TableParams> textList, List<IconTableParams> tableIcons)
        {
            // The sum of all entries' widths. A sum of zero or less makes InitTablePanel fall back
            // to a default width.
            var width = textList.Sum(t => t.Value.Width);

            tablePanel = InitTablePanel(valueCount, width);

            int i = 0;
            // Column styles are added for every entry except the last. With widths 100, 120 (span
            // 2) and 80, the styles are 100, 60 and 60, and the 80 entry gets no style.
            foreach (var text in textList)
            {
                if (i == textList.Count - 1)
                    break;

                if (text.Value.ColumnSpan == 2)
                {
                    // Integer division splits the width into equal IN and OUT columns; an odd
                    // width such as 125 gives 62 and 62.
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, text.Value.Width / 2));
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, text.Value.Width / 2));
                }
                else
                {
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, text.Value.Width));
                }
                i++;
            }

            // Needs tablePanel from InitTablePanel. It fills column 0 before the header labels are
            // placed.
            AddActuatorStatus();

            foreach (string text in textList.Keys)
            {
                var tableParams = textList[text];
                // Each dictionary key is used as the header text, and its TableParams give the
                // cell and span.
                AddLabel(text, tableParams);
            }
            AddIcons(tableIcons);

            // Added only after every cell is filled.
            Controls.Add(tablePanel);
        }

        protected virtual FrameLayoutPanel InitTablePanel(int valueCount, int width)
        {
            FrameLayoutPanel tablePanel = new FrameLayoutPanel();
            // One column per value plus column 0 for the status control.
            tablePanel.ColumnCount = valueCount + 1;
            int panelWidth = width + 7;
            if (panelWidth <= 7)
            {
                // With three values there are 4 columns, giving a fallback width of 400.
                panelWidth = DefaultColumnWidth * tablePanel.ColumnCount;
            }

            int panelHeight = 101;

            // The panel is 116 pixels high (101 + 15). The frame below is drawn 115 high and one
            // pixel narrower than the panel.
            tablePanel.Size = new Size(panelWidth, panelHeight + 15);

            tablePanel.DrawBackgraundFrame(TableStyle.HorizontalTopHead, HeaderHeight, panelWidth - 1, panelHeight + InOutRowHeight);


            tablePanel.Location = new Point(0, 35);
            // The control takes its size from the table: panel width by 35 + 116 = 151 pixels.
            this.Size = new Size(tablePanel.Size.Width, tablePanel.Location.Y + tablePanel.Size.Height);
            tablePanel.Padding = new Padding(5, 2, 5, 2);

            tablePanel.RowCount = RowCount;

            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, InOutRowHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, IconRowHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, ValueRowHeight));

            return tablePanel;
        }

        /// <summary>
        /// Posiciona o componente ActuatorStatus e Direction label.
        /// </summary>
        /// <returns></returns>
        protected virtual void AddActuatorStatus()
        {
            actuatorStatusControl = new ActuatorStatusControl();
            actuatorStatusControl.Anchor = AnchorStyles.None;
            // Column 0, spanning row 1 and row 2 (the IN/OUT and icon rows); the direction label
            // goes into row 3.
            tablePanel.Controls.Add(actuatorStatusControl, 0, 1);
            tablePanel.SetRowSpan(actuatorStatusControl, 2);

            directionLabel = new Label();
            directionLabel.Text = DefaultDirectionText;
            directionLabel.Font = FontsManager.Lato9;
            directionLabel.Anchor = AnchorStyles.Left;
            directionLabel.UseCompatibleTextRendering = true;
            using (Graphics g = CreateGraphics())
            {
                SizeF size = g.MeasureString(DefaultDirectionText, directionLabel.Font);
                // Measured for "IDLE" only; UpdateDirection measures again for each new text.
                directionLabel.Size = new Size((int)Math.Ceiling(size.Width), 17);
            }
            directionLabel.Margin = new Padding(0);

            tablePanel.Controls.Add(directionLabel, 0, 3);
        }

        /// <summary>
        /// Posiciona os labels na primeira linha, essa posição é definida na criação da lista "TableParams" em SmartActuatorInfo.cs.
        /// </summary>
        protected virtual void AddLabel(string text, TableParams tableParams)
        {
            Label label = new Label();
            label.Text = text;
            label.Anchor = AnchorStyles.None;
            label.Font = FontsManager.LatoBold11;
            label.UseCompatibleTextRendering = true;
            using (Graphics g = CreateGraphics())
            {
                SizeF size = g.MeasureString(text, label.Font);
                label.Size = new Size((int)Math.Ceiling(size.Width), 17);
            }
            label.ForeColor = ControlConstants.ButtonTextColor;
            label.BackColor = ControlConstants.PanelsColor;
            label.Padding = new Padding(0);
            label.Margin = new Padding(0);

            // The position and span come entirely from TableParams, so header labels for the same
            // cell would overlap.
            tablePanel.Controls.Add(label, tableParams.ColumnPosition, tableParams.RowPosition);
            tablePanel.SetColumnSpan(label, tableParams.ColumnSpan);
            int width = tableParams.Width > 0 ? tableParams.Width : DefaultColumnWidth;
            // Any span above 1 also adds IN and OUT labels in this column and the next one, in row
            // 1.
            if (tableParams.ColumnSpan > 1)
            {
                width = width / 2;
                AddInOutLabels(tableParams.ColumnPosition);
            }
        }

        /// <summary>
        /// Posiciona todos os labels de valor, "x" é somente um placeholder, 
        /// </summary>
        protected virtual void AddValueLabels(List<DataValueType> values)
        {
            // Starts at 1 because column 0 holds the status control, so the value at index k goes
            // into column k + 1 of row 3.
            int i = 1;
            //valores a partir da segunda coluna
            foreach (DataValueType value in values)
            {
                Label label = new Label();
                tablePanel.Controls.Add(label, i, 3);
                label.AutoSize = true;
                label.Anchor = AnchorStyles.None;
                label.Font = FontsManager.Lato11;
                label.UseCompatibleTextRendering = true;

                // The Name is the key that UpdateData and UpdateDataWithError search for.
                label.Name = value.ToString();
                // Shown until the first UpdateData or UpdateDataWithError call.
                label.Text = "x";
                i++;
            }
        }

        /// <summary>
        /// Posiciona os labels "IN" e "OUT".
        /// Visto que existem quatro linhas de table, a posição da coluna deve ser levada em consideração.
        /// </summary>
        protected virtual void AddInOutLabels(int column)
        {
            Label labelIn = new Label();
            labelIn.Text = "IN";
            labelIn.Anchor = AnchorStyles.Bottom;
            labelIn.Font = FontsManager.LatoBold9;
            labelIn.UseCompatibleTextRendering = true;
            labelIn.Size = new Size(18, 12);
            // Row 1 is the IN/OUT sub-header row, so both labels sit under the column pair of a
            // two-column header.
            tablePanel.Controls.Add(labelIn, column, 1);

            Label labelOut = new Label();
            labelOut.Text = "OUT";
            labelOut.Anchor = AnchorStyles.Bottom;
            labelOut.Font = FontsManager.LatoBold9;
            labelOut.UseCompatibleTextRendering = true;           
            labelOut.Size = new Size(40, 12);
            tablePanel.Controls.Add(labelOut, column + 1, 1);

        }

        /// <summary>
        /// O tamanho dos ícones e a posição de cada um é definida em SmartActuatorInfo.cs.
        /// </summary>
        protected virtual void AddIcons(List<IconTableParams> icons)
        {
            foreach (var iconParams in icons)
            {
                PictureBox pictureBox = new PictureBox();

                // A missing file is only logged. An empty PictureBox is still added at that cell.
                if (File.Exists(IconPath + iconParams.IconName))
                {
                    pictureBox.Image = Image.FromFile(IconPath + iconParams.IconName);
                    pictureBox.AutoSize = true;
                    pictureBox.Anchor = AnchorStyles.Bottom;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("File not found " + iconParams.IconName);
                }

                tablePanel.Controls.Add(pictureBox, iconParams.ColumnPosition, iconParams.RowPosition);
                // Span and position come from IconTableParams, not from the header entries.
                tablePanel.SetColumnSpan(pictureBox, iconParams.ColumnSpan);
            }
        }
        #endregion

        #region Errors

        /// <summary>
        /// Muda os valores para "x" em caso de erro de leitura e ativa ao label de errro que possui um tooltip com mais informações.
        /// </summary>
        /// <param name="errors"></param>
        public void UpdateDataWithError(Dictionary<DataValueType, string> errors)
        {
            // Each key's label shows "N/A" and gets the error message as its tooltip; a later
            // UpdateData clears that tooltip.
            foreach (DataValueType datavalue in errors.Keys)
            {
                if (tablePanel.Controls.Find(datavalue.ToString(), true).FirstOrDefault() is Label label)
                {
                    label.Text = "N/A";
                    label.UseCompatibleTextRendering = true;
                    toolTip.SetToolTip(label, errors[datavalue]);
                    using (Graphics g = CreateGraphics())
                    {
                        SizeF size = g.MeasureString(label.Text, label.Font);
                        // The height 12 is the same as ValueRowHeight, which UpdateData uses.
                        label.Size = new Size((int)Math.Ceiling(size.Width), 12);
                    }
                }
                else
                {
                    // Unlike UpdateData, a missing label is reported through Trace.
                    System.Diagnostics.Trace.WriteLine($"label with {datavalue} was not found");
                }
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Iterates over a copy, because disposing a child control removes it from Controls
                // and would change the collection during the loop.
                foreach (var o in new System.Collections.ArrayList(this.Controls))
                {
                    if (o is Control c)
                    {
                        // Only direct children are unhooked here; this covers the optional check
                        // box and the troubleshoot icon, but not the picture boxes inside
                        // tablePanel.
                        if (c is CheckBox)
                            (c as CheckBox).CheckedChanged -= ActivateCheckBox_CheckedChanged;
                        if (c is PictureBox)
                            (c as PictureBox).Click -= troubleshootIcon_Click;
                        // Disposing tablePanel also disposes the labels, picture boxes and status
                        // control it contains.
                        c.Dispose();
                    }
                }
                this.Controls.Clear();
            }

            // Holds the container created in InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
