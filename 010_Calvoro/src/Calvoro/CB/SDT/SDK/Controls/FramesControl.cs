using System;
using System.Drawing;
using System.Windows.Forms;

using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class FramesControl : UserControl
    {
        private const string InputText = "Input";
        private const string LedsText = "Led's";

        /// <summary>
        /// {0} takes HChar or AChar and {1} takes InputText or LedsText.
        /// </summary>
        private const string FormatString = "Openbus™ \"{0}-Frame\" {1}";

        /// <summary>
        /// Prefixes for the LED labels, such as H0 to H31, and the letter put into the title.
        /// </summary>
        private const string HChar = "H";
        private const string AChar = "A";

        /// <summary>
        /// Pixel size of one grid cell; each LED needs two cells stacked, one for its label and one
        /// for its lamp, and the row styles in AddFrameControls write the same 30 out.
        /// </summary>
        private const int CellHeight = 30;
        private const int CellWidth = 43;

        private Label nameLabel;

        /// <summary>
        /// ledsCount lamps are numbered from startFrom, which is also the first input bit they
        /// show, and are spread over rowsCount LED rows; every value set below divides evenly.
        /// </summary>
        private int ledsCount;
        private int startFrom;
        private int rowsCount;

        private string currentChar;

        /// <summary>
        /// Indexed by lamp slot, not by bit: slot k shows bit startFrom + k.
        /// </summary>
        private LedControl[] ledArray;
        private FrameLayoutPanel tablePanel;

        private TableStyle tableStyle;

        bool clickable;

        /// <summary>
        /// InitFrameParams reads this at the frame type's integer value minus 3.
        /// </summary>
        private readonly String[] typeTitels = new String[]
        {
            "Data (ID3)",
            "Service (ID4)",
            "ExBits (ID5)",
            "Res (ID6)",
            "Scale (ID7)"
        };

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters: InitFrameParams writes the title into the label made by AddTitle,
        /// AddTablePanel sizes itself from the counts that InitFrameParams sets and sits under the
        /// label, and AddFrameControls fills the panel that AddTablePanel made.
        /// </summary>
        public FramesControl(FrameControlType frameType)
        {
            InitializeComponent();

            SuspendLayout();

            AddTitle();

            InitFrameParams(frameType);
            AddTablePanel();

            AddFrameControls();

            ResumeLayout();
            PerformLayout();
        }


        /// <summary>
        /// Hides Control.Enabled, so it applies only through a FramesControl reference; the setter
        /// changes every lamp but none of the labels.
        /// </summary>
        public new bool Enabled
        {
            get
            {
                return ledArray[startFrom].Enabled;
            }

            set
            {
                for (int i = startFrom; i < ledsCount + startFrom; i++)
                {
                    ledArray[i - startFrom].Enabled = value;
                }
            }
        }

        /// <summary>
        /// Tests bit startFrom + k for each slot k. Example: an A input grid (startFrom 12) given
        /// 0x1000 lights slot 0, labelled A12, and turns every other lamp off. Each call rewrites
        /// all lamps, so states set by clicks are lost.
        /// </summary>
        public void UpdateIndicators(uint input)
        {
            for (int i = startFrom; i < ledsCount + startFrom; i++)
            {
                if ((input & (1 << i)) != 0)
                    ledArray[i - startFrom].Status = LedStatus.Active;
                else
                    ledArray[i - startFrom].Status = LedStatus.Normal;
            }
        }

        private void AddTitle()
        {
            nameLabel = new Label();
            nameLabel.Location = new Point(0, 0);
            nameLabel.AutoSize = true;
            nameLabel.Font = FontsManager.LatoBold14;

            nameLabel.UseCompatibleTextRendering = true;

            this.Controls.Add(nameLabel);
        }

        /// <summary>
        /// A type without a case here leaves rowsCount at zero, and AddTablePanel then divides by
        /// it, so each type in use needs a case.
        /// </summary>
        private void InitFrameParams(FrameControlType frameType)
        {
            switch (frameType)
            {
                case FrameControlType.HAnalogFrameInput:

                    nameLabel.Text = string.Format(FormatString, HChar, InputText);
                    ledsCount = 8;
                    startFrom = 0;
                    rowsCount = 1;
                    tableStyle = TableStyle.HorizontalTopHead;

                    currentChar = HChar;
                    break;

                case FrameControlType.HFrameInput:

                    nameLabel.Text = string.Format(FormatString, HChar, InputText);
                    ledsCount = 32;
                    startFrom = 0;
                    rowsCount = 2;
                    tableStyle = TableStyle.HorizontalDoubleHead;


                    currentChar = HChar;
                    break;

                case FrameControlType.AFrameLeds:

                    nameLabel.Text = string.Format(FormatString, AChar, LedsText);
                    ledsCount = 12;
                    startFrom = 0;
                    rowsCount = 1;
                    tableStyle = TableStyle.HorizontalTopHead;
                    currentChar = AChar;
                    break;

                case FrameControlType.AFrameInput:

                    nameLabel.Text = string.Format(FormatString, AChar, InputText);
                    ledsCount = 20;
                    startFrom = 12;
                    rowsCount = 2;
                    tableStyle = TableStyle.HorizontalDoubleHead;

                    currentChar = AChar;
                    break;

                case FrameControlType.Data:
                case FrameControlType.Service:
                case FrameControlType.ExBits:
                case FrameControlType.Res:
                case FrameControlType.Scale:

                    {
                        // Only integer values 3 to 7 stay inside typeTitels.
                        int titleCounter = Convert.ToInt32(frameType) - 3;

                        nameLabel.Text = typeTitels[titleCounter];

                        ledsCount = 32;
                        startFrom = 0;
                        rowsCount = 2;


                        tableStyle = TableStyle.HorizontalDoubleHead;

                        // An empty prefix gives bare numbers, 0 to 31, as labels.
                        currentChar = string.Empty;
                    }
                    break;

                case FrameControlType.ICode:

                    nameLabel.Text = "I Code";

                    ledsCount = 32;
                    startFrom = 0;
                    rowsCount = 2;
                    tableStyle = TableStyle.HorizontalDoubleHead;

                    currentChar = " ";
                    // Only the two code types let a click toggle a lamp.
                    clickable = true;
                    break;

                case FrameControlType.BCode:

                    nameLabel.Text = "B Code";

                    ledsCount = 32;
                    startFrom = 0;
                    rowsCount = 2;
                    tableStyle = TableStyle.HorizontalDoubleHead;

                    currentChar = " ";
                    clickable = true;
                    break;
            }
        }

        /// <summary>
        /// Example for 32 LEDs in 2 rows: 16 columns, width 43 * 16 + 20 = 708, height 30 * 2 * 2 +
        /// 10 = 130, where the factor 2 counts the label row and the lamp row of each LED row.
        /// </summary>
        private void AddTablePanel()
        {
            int horizontalSize = ledsCount / rowsCount;
            int tableWidth = CellWidth * horizontalSize + 20;
            int tableHeight = CellHeight * rowsCount * 2 + 10;

            tablePanel = new FrameLayoutPanel();
            this.Controls.Add(tablePanel);
            tablePanel.Size = new Size(tableWidth, tableHeight);

            // Provisional size; AddFrameControls later resizes the control to end at the panel's
            // right and bottom edges.
            this.Width = tableWidth + 100;
            this.Height = nameLabel.Height + tableHeight + CellHeight;


            tablePanel.ColumnCount = ledsCount / rowsCount;
            tablePanel.RowCount = rowsCount * 2;

            tablePanel.Location = new Point(5, nameLabel.Height + 10);
            tablePanel.Padding = new Padding(2, 1, 2, 1);

            tablePanel.DrawBackgraundFrame(tableStyle, CellHeight, tableWidth - 4, tableHeight - 3);
        }

        private void AddFrameControls()
        {
            // Sized to ledsCount, so slots run from 0 to ledsCount - 1 whatever startFrom is.
            ledArray = new LedControl[ledsCount];

           
            for (int rowCounter = 0; rowCounter < rowsCount; rowCounter++)
            {
                // Two 30-pixel rows per LED row: labels go in the even table row and lamps in the
                // odd row below it.
                tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));

                int horizontalSize = ledsCount / rowsCount;
                for (int collumnCounter = 0; collumnCounter < horizontalSize; collumnCounter++)
                {
                    // Column styles are added only while the first row is filled, so later rows do
                    // not add them again; the last column gets no explicit style.
                    if (collumnCounter < horizontalSize - 1 && rowCounter == 0)
                        tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, CellWidth));

                    Label label = new Label();

                    tablePanel.Controls.Add(label, collumnCounter, rowCounter * 2);

                    // The bit this cell shows. Example: an A input grid with 10 lamps per row, at
                    // row 1 column 3, gives 10 + 3 + 12 = 25, label A25, slot 13.
                    int indexAll = ledsCount / rowsCount * rowCounter + collumnCounter + startFrom;
                    label.Text = currentChar + indexAll.ToString();
                    label.UseCompatibleTextRendering = true;

                    label.Font = FontsManager.LatoBold12;
                    label.ForeColor = ControlConstants.ButtonTextColor;
                    label.BackColor = ControlConstants.PanelsColor;
                    label.Margin = new Padding(5, 5, 0, 0);
                    label.Padding = new Padding(0);
                    // Names follow the label text, for example labelH5 and ledH5.
                    label.Name = "label" + label.Text;
                    label.AutoSize = true;


                    LedControl led = new LedControl();

                    led.Margin = new Padding(5, 5, 0, 0);

                    led.Name = "led" + label.Text;
                    // Every lamp is wired to Led_Click, and the clickable flag decides whether the
                    // click has any effect.
                    led.Click += Led_Click;

                    tablePanel.Controls.Add(led, collumnCounter, rowCounter * 2 + 1);
                    ledArray[indexAll - startFrom] = led;
                }
            }

            // Replaces the size set in AddTablePanel, so the control ends at the panel's far
            // edges, for example 5 + 708 = 713 pixels wide for 32 LEDs.
            this.Size = new Size(
                tablePanel.Left + tablePanel.Width, 
                tablePanel.Top + tablePanel.Height);
        }

        private void Led_Click(object sender, EventArgs e)
        {
            if (!clickable)
                return;

            // The cast holds because this handler is attached only to LedControl instances.
            LedControl led = (LedControl)sender;

            if (led.Status == LedStatus.Active)
                led.Status = LedStatus.Normal;
            else
                led.Status = LedStatus.Active;
        }

        /// <summary>
        /// i is a slot, not a bit: with startFrom 12, slot 0 is bit 12. An i outside 0 to ledsCount
        /// - 1 throws IndexOutOfRangeException.
        /// </summary>
        internal bool IsBitActive(int i)
        {
            return ledArray[i].Status == LedStatus.Active;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "FramesControl";
            this.Size = new Size(76, 76);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
