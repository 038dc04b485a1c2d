/*
 * Shows a bit field as a grid of LED indicators, each captioned with its bit number, in one of
 * several layouts picked by FrameControlType. The constructor runs a fixed chain: the title label
 * is created, the layout switch fills the shared fields (LED count, first bit, rows, style,
 * caption prefix, clickability), the table panel is sized from those fields, and the captions and
 * LEDs are placed. Callers push a packed word through UpdateIndicators, or read LEDs back with
 * IsBitActive for the types that let clicks toggle them.
 */
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls;

public class FramesControl : UserControl
{
    private const string InputText = "Input";
    private const string LedsText = "Led's";
    private const string FormatString = "Openbus™ \"{0}-Frame\" {1}";

    private const string HChar = "H";
    private const string AChar = "A";
    private const int CellHeight = 30;
    private const int CellWidth = 43;

    /// <summary>
    /// Indexed by the FrameControlType value minus three, so its order has to follow the Data
    /// through Scale members of that enum.
    /// </summary>
    private readonly string[] typeTitels = ["Data (ID3)", "Service (ID4)", "ExBits (ID5)", "Res (ID6)", "Scale (ID7)"];

    private Label nameLabel = null!;
    private int ledsCount;
    /// <summary>
    /// First bit number the LEDs cover; ledArray is zero-based, so bit n lives at ledArray[n -
    /// startFrom].
    /// </summary>
    private int startFrom;
    private int rowsCount;
    private string currentChar;
    private LedControl[] ledArray = null!;
    private FrameLayoutPanel tablePanel = null!;
    private TableStyle tableStyle;
    private bool clickable;

    private System.ComponentModel.IContainer? components = null;

    public FramesControl(FrameControlType frameType)
    {
        InitializeComponent();
        SuspendLayout();
        // Order matters: InitFrameParams writes nameLabel.Text so the label must exist first,
        // AddTablePanel sizes from the fields the switch sets and from the label height, and
        // AddFrameControls fills the panel AddTablePanel creates.
        AddTitle();
        InitFrameParams(frameType);
        AddTablePanel();
        AddFrameControls();
        ResumeLayout();
        PerformLayout();
    }

    /// <summary>
    /// Hides the base Enabled: the setter touches only the LEDs, not the captions or the control
    /// itself, and the getter reports a single LED.
    /// </summary>
    public new bool Enabled
    {
        get { return ledArray[startFrom].Enabled; }
        set
        {
            for (var i = startFrom; i < ledsCount + startFrom; i++)
                ledArray[i - startFrom].Enabled = value;
        }
    }

    /// <summary>
    /// Bit i of input drives the LED at i - startFrom, Active when set; bits outside startFrom to
    /// startFrom + ledsCount - 1 are ignored. For the A-frame input layout (startFrom 12, 20 LEDs),
    /// input 0x1000 lights the first LED, captioned A12.
    /// </summary>
    public void UpdateIndicators(uint input)
    {
        for (var i = startFrom; i < ledsCount + startFrom; i++)
        {
            ledArray[i - startFrom].Status = (input & (1 << i)) != 0 ? LedStatus.Active : LedStatus.Normal;
        }
    }

    #region Private methods

    private void AddTitle()
    {
        nameLabel = new Label();

        nameLabel.Location = new Point(0, 0);
        nameLabel.AutoSize = true;
        nameLabel.Font = FontsManager.LatoBold14;
        nameLabel.UseCompatibleTextRendering = true;
        Controls.Add(nameLabel);
    }

    private void InitFrameParams(FrameControlType frameType)
    {
        // A value matched by no case leaves rowsCount at zero, so the integer divisions in
        // AddTablePanel throw. Each ledsCount set here divides evenly by its rowsCount, giving
        // whole columns per row.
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
                // Covers bits 12 to 31 in two rows of ten; the A-frame LED layout covers bits 0 to
                // 11.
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
                var indexTitle = Convert.ToInt32(frameType) - 3; // 3 - FrameControlType where types starts
                nameLabel.Text = typeTitels[indexTitle];
                ledsCount = 32;
                startFrom = 0;
                rowsCount = 2;
                tableStyle = TableStyle.HorizontalDoubleHead;
                currentChar = string.Empty;
                break;
            case FrameControlType.ICode:
                nameLabel.Text = "I Code";
                ledsCount = 32;
                startFrom = 0;
                rowsCount = 2;
                tableStyle = TableStyle.HorizontalDoubleHead;
                currentChar = " ";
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

    private void AddTablePanel()
    {
        // Width is columns times CellWidth plus 20, height is two table rows per LED row plus 10:
        // 32 LEDs in 2 rows give 16 columns, 16 * 43 + 20 = 708 wide and 30 * 4 + 10 = 130 high.
        var pw = ledsCount / rowsCount * CellWidth + 20;
        var ph = CellHeight * rowsCount * 2 + 10;

        tablePanel = new FrameLayoutPanel();
        Controls.Add(tablePanel);
        tablePanel.Size = new Size(pw, ph);
        // Provisional size; AddFrameControls later replaces it with the panel's right and bottom
        // edges.
        Width = pw + 100;
        Height = nameLabel.Height + ph + CellHeight;

        tablePanel.ColumnCount = ledsCount / rowsCount;
        tablePanel.RowCount = rowsCount * 2;
        tablePanel.Location = new Point(5, nameLabel.Height + 10);
        tablePanel.Padding = new Padding(2, 1, 2, 1);
        tablePanel.DrawBackgraundFrame(tableStyle, CellHeight, pw - 4, ph - 3);
    }

    private void AddFrameControls()
    {
        ledArray = new LedControl[ledsCount];
        // Each pass fills one LED row: two absolute row styles, captions in table row i * 2 and
        // their LEDs in row i * 2 + 1.
        for (var i = 0; i < rowsCount; i++)
        {
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, CellHeight));
            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, CellHeight));
            var maxColumns = ledsCount / rowsCount;
            for (var j = 0; j < maxColumns; j++)
            {
                // Column styles are added only on the first pass, and for all columns but the
                // last, which gets no explicit style.
                if (j < maxColumns - 1 && i == 0)
                {
                    tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, CellWidth));
                }

                var label = new Label();
                tablePanel.Controls.Add(label, j, i * 2);
                // Bit number for this cell: in the A-frame input layout, row 1 column 3 gives 10 *
                // 1 + 3 + 12 = 25, captioned A25 and stored at ledArray[13].
                var currentLed = ledsCount / rowsCount * i + j + startFrom;
                label.Text = currentChar + currentLed;
                label.UseCompatibleTextRendering = true;
                label.Font = FontsManager.LatoBold12;
                label.ForeColor = ControlConstants.ButtonTextColor;
                label.BackColor = ControlConstants.PanelsColor;
                label.Margin = new Padding(5, 5, 0, 0);
                label.Padding = new Padding(0);
                label.Name = "label" + label.Text;
                label.AutoSize = true;


                var led = new LedControl();
                led.Margin = new Padding(5, 5, 0, 0);
                led.Name = "led" + label.Text;
                // Every LED gets the handler; whether a click does anything is decided per type by
                // clickable.
                led.Click += Led_Click;
                tablePanel.Controls.Add(led, j, i * 2 + 1);
                ledArray[currentLed - startFrom] = led;
            }
        }
        Size = new Size(tablePanel.Left + tablePanel.Width, tablePanel.Top + tablePanel.Height);
    }

    private void Led_Click(object? sender, EventArgs e)
    {
        if (!clickable) return;

        var currentLed = (LedControl)sender!;
        if (currentLed.Status == LedStatus.Active)
        {
            currentLed.Status = LedStatus.Normal;
        }
        else
        {
            currentLed.Status = LedStatus.Active;
        }
    }

    /// <summary>
    /// The index is the array position, not the bit number; the two coincide only for layouts with
    /// startFrom 0.
    /// </summary>
    internal bool IsBitActive(int i) => ledArray[i].Status == LedStatus.Active;

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        Name = "FramesControl";
        Size = new Size(76, 76);
        ResumeLayout(false);
        PerformLayout();
    }
}
