
/*
 * Provides a fixed-size editor for two independent lists of whole-number points, each enabled by
 * its own checkbox. Each list is kept as "x=…, y=…" strings in a list box. The X/Y inputs add an
 * entry or, while one is selected, overwrite it, and entries can be removed, cleared, or saved to
 * and loaded from an XML file through FileHelper. Points1 and Points2 hold the committed values;
 * apart from the Clear buttons, they change only through SetPoints1/SetPoints2 or Ok, which parses
 * the list box text back into points. Ok then raises the Ok event and sets the parent form's
 * DialogResult.
 */
namespace Calvoro.CB.SDT.SDK.Controls
{
    using GlobalUI;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    public class AddPointsControl : UserControl
    {
        /// <summary>
        /// These buttons are created in the constructor rather than in InitializeComponent, then
        /// added to the panels InitializeComponent built. Names ending in 1 act on the first list
        /// box and inputs; those ending in 2 act on the second.
        /// </summary>
        private readonly RoundedButton _buttonAdd1;
        private readonly RoundedButton _buttonRemove1;
        private readonly RoundedButton _buttonClear1;
        private readonly RoundedButton _buttonAdd2;
        private readonly RoundedButton _buttonRemove2;
        private readonly RoundedButton _buttonClear2;
        private readonly RoundedButton _buttonOk;
        private readonly RoundedButton _buttonSave1;
        private readonly RoundedButton _buttonLoad1;
        private readonly RoundedButton _buttonSave2;
        private readonly RoundedButton _buttonLoad2;
        private IContainer components;
        private Panel _xyPanel1;
        private NumericUpDown _numericUpDownY1;
        private NumericUpDown _numericUpDownX1;
        private Label _labelY;
        private Label _labelX;
        private TableLayoutPanel _tableLayoutPanel;
        private Panel _buttonPanel1;
        private ListBox _pointsListBox1;
        private ListBox _pointsListBox2;
        private Panel _buttonPanel2;
        private Panel _xyPanel2;
        private NumericUpDown _numericUpDownY2;
        private NumericUpDown _numericUpDownX2;
        private Label label3;
        private Label label4;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private Panel _panelButton;

        /// <summary>
        /// The committed points. The list boxes hold the working copy: loading, adding, editing and
        /// removing change only the list box until Ok parses it back into these lists.
        /// </summary>
        public List<Point> Points1 { get; private set; }
        public List<Point> Points2 { get; private set; }

        /// <summary>
        /// Keeps the caller's list by reference and shows it. Clear, and Ok with the box unchecked,
        /// later empty that same list object. Ok with the box checked swaps in a new list and
        /// leaves the caller's list as it was. Passing null empties the list box.
        /// </summary>
        public void SetPoints1(List<Point> points)
        {
            Points1 = points;
            FillPoints(_pointsListBox1, points);
        }

        public void SetPoints2(List<Point> points)
        {
            Points2 = points;
            FillPoints(_pointsListBox2, points);
        }

        public DialogResult DialogResult { get; private set; }

        /// <summary>
        /// Raised by Ok with null event args after Points1 and Points2 are updated, so handlers
        /// read the new values.
        /// </summary>
        public event EventHandler Ok;

        public AddPointsControl()
        {
            InitializeComponent();
            // TabIndex 4 and 9 put each Add button after its panel's X input (2 or 7) and Y input
            // (3 or 8) in the tab order.
            _buttonAdd1 = new RoundedButton("Add", GlobalUI.FontsManager.Lato9, 25)
            {
                TabIndex = 4
            };
            _buttonAdd2 = new RoundedButton("Add", GlobalUI.FontsManager.Lato9, 25)
            {
                TabIndex = 9
            };
            _buttonRemove1 = new RoundedButton("Remove selected", GlobalUI.FontsManager.Lato9, 25);
            _buttonRemove2 = new RoundedButton("Remove selected", GlobalUI.FontsManager.Lato9, 25);
            _buttonSave1 = new RoundedButton("Save Limit Line", GlobalUI.FontsManager.Lato9, 25);
            _buttonSave2 = new RoundedButton("Save Limit Line", GlobalUI.FontsManager.Lato9, 25);
            _buttonLoad1 = new RoundedButton("Load Limit Line", GlobalUI.FontsManager.Lato9, 25);
            _buttonLoad2 = new RoundedButton("Load Limit Line", GlobalUI.FontsManager.Lato9, 25);
            _buttonClear1 = new RoundedButton("Clear", GlobalUI.FontsManager.Lato9, 25);
            _buttonClear2 = new RoundedButton("Clear", GlobalUI.FontsManager.Lato9, 25);
            _buttonOk = new RoundedButton("Ok", GlobalUI.FontsManager.Lato9, 25);

            _buttonAdd1.Leave += _buttonAdd1_Leave;
            _buttonAdd2.Leave += _buttonAdd2_Leave;
            _buttonAdd1.KeyDown += _buttonAdd1_KeyDown;
            _buttonAdd2.KeyDown += _buttonAdd2_KeyDown;
            _xyPanel1.Controls.Add(_buttonAdd1);
            _xyPanel2.Controls.Add(_buttonAdd2);
            _buttonPanel1.Controls.Add(_buttonClear1);
            _buttonPanel1.Controls.Add(_buttonRemove1);
            _buttonPanel2.Controls.Add(_buttonClear2);
            _buttonPanel2.Controls.Add(_buttonRemove2);
            _buttonPanel1.Controls.Add(_buttonSave1);
            _buttonPanel1.Controls.Add(_buttonLoad1);
            _buttonPanel2.Controls.Add(_buttonSave2);
            _buttonPanel2.Controls.Add(_buttonLoad2);
            _panelButton.Controls.Add(_buttonOk);

            // Offsets are relative to the containing panel: Add sits right of the X/Y inputs, and
            // the Remove, Save and Load buttons stack 30 pixels apart.
            _buttonAdd1.Location = new Point(145, 9);
            _buttonRemove1.Location = new Point(5, 5);
            _buttonSave1.Location = new Point(5, 35);
            _buttonLoad1.Location = new Point(5, 65);
            _buttonClear1.Location = new Point(141, 5);

            _buttonAdd2.Location = new Point(145, 9);
            _buttonRemove2.Location = new Point(5, 5);
            _buttonSave2.Location = new Point(5, 35);
            _buttonLoad2.Location = new Point(5, 65);
            _buttonClear2.Location = new Point(141, 5);
            _buttonOk.Location = new Point(300, 0);

            _buttonAdd1.Click += _buttonAdd1_Click;
            _buttonClear1.Click += _buttonClear1_Click;
            _buttonSave1.Click += _buttonSave1_Click;
            _buttonLoad1.Click += _buttonLoad1_Click;
            _buttonRemove1.Click += _buttonRemove1_Click;

            _buttonAdd2.Click += _buttonAdd2_Click;
            _buttonClear2.Click += _buttonClear2_Click;
            _buttonRemove2.Click += _buttonRemove2_Click;
            _buttonSave2.Click += _buttonSave2_Click;
            _buttonLoad2.Click += _buttonLoad2_Click;
            _buttonOk.Click += _buttonOk_Click;

            // Starts with empty lists, so Clear and an unchecked Ok never meet null unless
            // SetPoints1 or SetPoints2 later passes null.
            Points1 = new List<Point>();
            Points2 = new List<Point>();

            // These lines must run after the buttons exist, because the CheckedChanged handlers
            // touch them. A CheckBox starts unchecked, and assigning an unchanged value raises no
            // event. So checkBox2 is set true and then false to make its handler actually run and
            // disable the second group, while the first group ends enabled.
            checkBox1.Checked = true;
            checkBox2.Checked = true;
            checkBox2.Checked = false;

        }

        /// <summary>
        /// Loading replaces only the list box contents. Points1 stays unchanged until Ok is
        /// clicked. A cancelled dialog leaves the list box as it was.
        /// </summary>
        private void _buttonLoad1_Click(object sender, EventArgs e)
        {
            List<Point> points = LoadFromXml();
            if (points != null)
            {
                FillPoints(_pointsListBox1, points);
            }
        }

        /// <summary>
        /// Saves the list box contents, including entries not yet confirmed with Ok, rather than
        /// Points1.
        /// </summary>
        private void _buttonSave1_Click(object sender, EventArgs e)
        {
            SaveToXml(CollectPoints(_pointsListBox1));
        }

        private void _buttonLoad2_Click(object sender, EventArgs e)
        {
            List<Point> points = LoadFromXml();
            if (points != null)
            {
                FillPoints(_pointsListBox2, points);
            }
        }

        /// <summary>
        /// Always clears the list box first. A null or empty list therefore leaves the list box
        /// empty.
        /// </summary>
        private void FillPoints(ListBox listBox, List<Point> points)
        {
            listBox.Items.Clear();
            if (points == null || points.Count == 0)
            {
                return;
            }

            // Uses the "x=…, y=…" format that ParsePointString reads back; changing it here breaks
            // CollectPoints and selection editing.
            points.ForEach(point =>
            {
                listBox.Items.Add($"x={point.X}, y={point.Y}");
            });
        }

        private void _buttonSave2_Click(object sender, EventArgs e)
        {
            SaveToXml(CollectPoints(_pointsListBox2));
        }

        /// <summary>
        /// Writes only if the user confirms a path. The default name is points.xml, and .xml is
        /// appended when the user types a name without an extension.
        /// </summary>
        private void SaveToXml(List<Point> points)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.AddExtension = true;                
                saveFileDialog.DefaultExt = "xml";
                saveFileDialog.FileName = "points.xml";
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    FileHelper.CreateXmlFile(saveFileDialog.FileName, "Points", points);
                }
            }
        }

        /// <summary>
        /// Returns null when the user cancels the dialog.
        /// </summary>
        private List<Point> LoadFromXml()
        {
            using (OpenFileDialog loadFileDialog = new OpenFileDialog())
            {
                loadFileDialog.DefaultExt = "xml";
                loadFileDialog.FileName = "points.xml";
                if (loadFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Whatever FileHelper.ReadXmlFile returns is passed straight through; the Load
                    // handlers skip a null result just as they skip a cancel.
                    return FileHelper.ReadXmlFile(loadFileDialog.FileName);
                }
            }

            return null;
        }

        /// <summary>
        /// Enter on the Add button adds or edits as a click would, then sends focus back to X so
        /// the next point can be typed straight away.
        /// </summary>
        private void _buttonAdd1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                _buttonAdd1_Click(sender, e);
                _numericUpDownX1.Focus();
            }
        }

        private void _buttonAdd2_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                _buttonAdd2_Click(sender, e);
                _numericUpDownX2.Focus();
            }
        }

        /// <summary>
        /// Whenever the Add button loses focus, focus moves to the X input of the same group.
        /// </summary>
        private void _buttonAdd1_Leave(object sender, EventArgs e)
        {
            _numericUpDownX1.Focus();
        }

        private void _buttonAdd2_Leave(object sender, EventArgs e)
        {
            _numericUpDownX2.Focus();
        }

        /// <summary>
        /// A checked group is rebuilt from its list box text. An unchecked group is emptied in
        /// place, so its list box entries are ignored even though they stay on screen.
        /// </summary>
        private void _buttonOk_Click(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                Points1 = CollectPoints(_pointsListBox1);
            }
            else
            {
                Points1.Clear();
            }

            if (checkBox2.Checked)
            {
                Points2 = CollectPoints(_pointsListBox2);
            }
            else
            {
                Points2.Clear();
            }

            Ok?.Invoke(this, null);
            // Setting the parent form's DialogResult closes that form when it was opened with
            // ShowDialog.
            ParentForm.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Reads points back from the display strings in list order. Items that don't split into
        /// exactly two comma-separated parts are skipped, and duplicates are kept.
        /// </summary>
        private static List<Point> CollectPoints(ListBox listBox)
        {
            List<Point> points = new List<Point>();
            foreach (var item in listBox.Items)
            {
                item.ToString();
                if (ParsePointString(item.ToString(), out int x, out int y))
                {
                    points.Add(new Point(x, y));
                }
            }

            return points;
        }

        /// <summary>
        /// The "x={X}, y={Y}" text of the values the NumericUpDowns show: a typed fraction is
        /// rounded to the whole number on screen, which ParsePointString reads back.
        /// </summary>
        private static string PointString(decimal x, decimal y)
        {
            // Example: x=12.5 and y=40 become "x=13, y=40". AwayFromZero rounds 12.5 up, whereas
            // Math.Round's default to-even rounding would give 12.
            return $"x={(int)Math.Round(x, MidpointRounding.AwayFromZero)}, y={(int)Math.Round(y, MidpointRounding.AwayFromZero)}";
        }

        /// <summary>
        /// Reverses PointString by splitting at the comma and parsing the text after each '='.
        /// Example: "x=120, y=40" splits into "x=120" and " y=40", giving x=120 and y=40. Any other
        /// number of comma parts returns false with x and y at 0. Two parts that are not integers
        /// make int.Parse throw rather than return false.
        /// </summary>
        private static bool ParsePointString(string text, out int x, out int y)
        {
            bool success = false;
            x = 0;
            y = 0;
            string[] separators = text.Split(',');
            if (separators.Count() == 2)
            {
                x = int.Parse(separators[0].Substring(separators[0].IndexOf('=') + 1));
                y = int.Parse(separators[1].Substring(separators[1].IndexOf('=') + 1));
                success = true;
            }

            return success;
        }

        private void _buttonRemove1_Click(object sender, EventArgs e)
        {
            // Only the first selected item is removed. Items.Remove deletes the first entry whose
            // text matches, so with duplicate strings an earlier identical copy may be the one
            // removed; the remaining contents are the same either way.
            if (_pointsListBox1.SelectedItems.Count > 0)
            {
                _pointsListBox1.Items.Remove(_pointsListBox1.SelectedItems[0]);
                _pointsListBox1.Refresh();
            }
        }

        private void _buttonRemove2_Click(object sender, EventArgs e)
        {
            if (_pointsListBox2.SelectedItems.Count > 0)
            {
                _pointsListBox2.Items.Remove(_pointsListBox2.SelectedItems[0]);
                _pointsListBox2.Refresh();
            }
        }

        /// <summary>
        /// Unlike Load, this empties Points1 at once, and with it any list passed to SetPoints1.
        /// </summary>
        private void _buttonClear1_Click(object sender, EventArgs e)
        {
            _pointsListBox1.Items.Clear();
            Points1.Clear();
        }

        private void _buttonClear2_Click(object sender, EventArgs e)
        {
            // Also empties any list passed to SetPoints2.
            _pointsListBox2.Items.Clear();
            Points2.Clear();
        }

        /// <summary>
        /// With no selection, appends a new entry. With a selection, overwrites that entry in place
        /// and clears the selection, which raises SelectedIndexChanged and turns the button text
        /// back to Add.
        /// </summary>
        private void _buttonAdd1_Click(object sender, EventArgs e)
        {
            if (_pointsListBox1.SelectedIndex == -1)
            {
                _pointsListBox1.Items.Add(PointString(_numericUpDownX1.Value, _numericUpDownY1.Value));
                return;
            }

            _pointsListBox1.Items[_pointsListBox1.SelectedIndex] =
                PointString(_numericUpDownX1.Value, _numericUpDownY1.Value);
            _pointsListBox1.SelectedItems.Clear();
        }

        /// <summary>
        /// Same add-or-overwrite logic as the first group, using the second list box and inputs.
        /// </summary>
        private void _buttonAdd2_Click(object sender, EventArgs e)
        {
            if (_pointsListBox2.SelectedIndex == -1)
            {
                _pointsListBox2.Items.Add(PointString(_numericUpDownX2.Value, _numericUpDownY2.Value));
                return;
            }

            _pointsListBox2.Items[_pointsListBox2.SelectedIndex] =
                PointString(_numericUpDownX2.Value, _numericUpDownY2.Value);

            _pointsListBox2.SelectedItems.Clear();
        }

        /// <summary>
        /// Unchecking only disables the group's controls; the list box keeps its entries, but Ok
        /// then empties Points1. Disabling the button panel also disables the Save and Load buttons
        /// inside it.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {
                _pointsListBox1.Enabled = true;
                _xyPanel1.Enabled = true;
                _buttonPanel1.Enabled = true;
                _buttonAdd1.Enabled = true;
                _buttonRemove1.Enabled = true;
                _buttonClear1.Enabled = true;
            }
            else
            {
                _pointsListBox1.Enabled = false;
                _xyPanel1.Enabled = false;
                _buttonPanel1.Enabled = false;
                _buttonAdd1.Enabled = false;
                _buttonRemove1.Enabled = false;
                _buttonClear1.Enabled = false;
            }
        }

        private void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox2.Checked)
            {
                _pointsListBox2.Enabled = true;
                _xyPanel2.Enabled = true;
                _buttonPanel2.Enabled = true;
                _buttonAdd2.Enabled = true;
                _buttonRemove2.Enabled = true;
                _buttonClear2.Enabled = true;
            }
            else
            {
                _pointsListBox2.Enabled = false;
                _xyPanel2.Enabled = false;
                _buttonPanel2.Enabled = false;
                _buttonAdd2.Enabled = false;
                _buttonRemove2.Enabled = false;
                _buttonClear2.Enabled = false;
            }
        }

        /// <summary>
        /// Selecting an entry switches the Add button to Edit and copies the entry's values into
        /// the inputs, so Add then overwrites it. With no selection, the button reads Add again.
        /// </summary>
        private void _pointsListBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_pointsListBox1.SelectedIndex > -1)
            {
                _buttonAdd1.SetText("Edit");
                if (ParsePointString(_pointsListBox1.Items[_pointsListBox1.SelectedIndex].ToString(), out int x,
                    out int y))
                {
                    _numericUpDownY1.Text = y.ToString();
                    _numericUpDownX1.Text = x.ToString();
                }
            }
            else
            {
                _buttonAdd1.SetText("Add");
            }
        }

        /// <summary>
        /// Mirrors the first list's handler for the second list box and its inputs.
        /// </summary>
        private void _pointsListBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_pointsListBox2.SelectedIndex != -1)
            {
                _buttonAdd2.SetText("Edit");
                if (ParsePointString(_pointsListBox2.Items[_pointsListBox2.SelectedIndex].ToString(), out int x,
                    out int y))
                {
                    _numericUpDownY2.Text = y.ToString();
                    _numericUpDownX2.Text = x.ToString();
                }
            }
            else
            {
                _buttonAdd2.SetText("Add");
            }
        }

        /// <summary>
        /// Shared by both list boxes. A click below the last entry hits no item (IndexFromPoint
        /// gives -1), so the selection is cleared and Add goes back to appending.
        /// </summary>
        private void _pointsListBox_MouseClick(object sender, MouseEventArgs e)
        {
            if (sender is ListBox listBox)
            {
                Point point = new Point(e.X, e.Y);
                if (listBox.IndexFromPoint(point) <= -1)
                {
                    listBox.SelectedItems.Clear();
                }
            }
        }

        /// <summary>
        /// Detaches every handler attached in the constructor and in InitializeComponent before the
        /// base class disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonAdd1.Leave -= _buttonAdd1_Leave;
                _buttonAdd2.Leave -= _buttonAdd2_Leave;
                _buttonAdd1.KeyDown -= _buttonAdd1_KeyDown;
                _buttonAdd2.KeyDown -= _buttonAdd2_KeyDown;
                _buttonAdd1.Click -= _buttonAdd1_Click;
                _buttonClear1.Click -= _buttonClear1_Click;
                _buttonSave1.Click -= _buttonSave1_Click;
                _buttonLoad1.Click -= _buttonLoad1_Click;
                _buttonRemove1.Click -= _buttonRemove1_Click;
                _buttonAdd2.Click -= _buttonAdd2_Click;
                _buttonClear2.Click -= _buttonClear2_Click;
                _buttonRemove2.Click -= _buttonRemove2_Click;
                _buttonSave2.Click -= _buttonSave2_Click;
                _buttonLoad2.Click -= _buttonLoad2_Click;
                _buttonOk.Click -= _buttonOk_Click;
                _pointsListBox2.MouseClick -= _pointsListBox_MouseClick;
                _pointsListBox2.SelectedIndexChanged -= _pointsListBox2_SelectedIndexChanged;
                _pointsListBox1.MouseClick -= _pointsListBox_MouseClick;
                _pointsListBox1.SelectedIndexChanged -= _pointsListBox1_SelectedIndexChanged;
                checkBox1.CheckedChanged -= checkBox1_CheckedChanged;
                checkBox2.CheckedChanged -= checkBox2_CheckedChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed 380×400 layout in a two-column table with a stretching left column and a
        /// 250-pixel right column. Each group has a checkbox row and a list box spanning two rows
        /// on the left, with the X/Y input panel and button panel on its right. The last row spans
        /// both columns and holds the Ok panel. The X/Y inputs step by 10 within 0 to 1000, and the
        /// RoundedButtons are added later by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            _xyPanel1 = new Panel();
            _numericUpDownY1 = new NumericUpDown();
            _numericUpDownX1 = new NumericUpDown();
            _labelY = new Label();
            _labelX = new Label();
            _tableLayoutPanel = new TableLayoutPanel();
            _buttonPanel2 = new Panel();
            _xyPanel2 = new Panel();
            _numericUpDownY2 = new NumericUpDown();
            _numericUpDownX2 = new NumericUpDown();
            label3 = new Label();
            label4 = new Label();
            _pointsListBox2 = new ListBox();
            _buttonPanel1 = new Panel();
            _pointsListBox1 = new ListBox();
            checkBox1 = new CheckBox();
            checkBox2 = new CheckBox();
            _panelButton = new Panel();
            _xyPanel1.SuspendLayout();
            ((ISupportInitialize)_numericUpDownY1).BeginInit();
            ((ISupportInitialize)_numericUpDownX1).BeginInit();
            _tableLayoutPanel.SuspendLayout();
            _xyPanel2.SuspendLayout();
            ((ISupportInitialize)_numericUpDownY2).BeginInit();
            ((ISupportInitialize)_numericUpDownX2).BeginInit();
            SuspendLayout();
            // 
            // _xyPanel1
            // 
            _xyPanel1.Controls.Add(_numericUpDownY1);
            _xyPanel1.Controls.Add(_numericUpDownX1);
            _xyPanel1.Controls.Add(_labelY);
            _xyPanel1.Controls.Add(_labelX);
            _xyPanel1.Dock = DockStyle.Fill;
            _xyPanel1.Location = new Point(133, 23);
            _xyPanel1.Name = "_xyPanel1";
            _xyPanel1.Size = new Size(244, 42);
            _xyPanel1.TabIndex = 0;
            // 
            // _numericUpDownY1
            // 
            _numericUpDownY1.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            _numericUpDownY1.Location = new Point(90, 11);
            _numericUpDownY1.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            _numericUpDownY1.Name = "_numericUpDownY1";
            _numericUpDownY1.Size = new Size(48, 20);
            _numericUpDownY1.TabIndex = 3;
            // 
            // _numericUpDownX1
            // 
            _numericUpDownX1.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            _numericUpDownX1.Location = new Point(20, 11);
            _numericUpDownX1.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            _numericUpDownX1.Name = "_numericUpDownX1";
            _numericUpDownX1.Size = new Size(48, 20);
            _numericUpDownX1.TabIndex = 2;
            // 
            // _labelY
            // 
            _labelY.AutoSize = true;
            _labelY.Location = new Point(75, 15);
            _labelY.Name = "_labelY";
            _labelY.Size = new Size(17, 13);
            _labelY.TabIndex = 1;
            _labelY.Text = "Y:";
            // 
            // _labelX
            // 
            _labelX.AutoSize = true;
            _labelX.Location = new Point(5, 15);
            _labelX.Name = "_labelX";
            _labelX.Size = new Size(17, 13);
            _labelX.TabIndex = 0;
            _labelX.Text = "X:";
            // 
            // _tableLayoutPanel
            // 
            _tableLayoutPanel.ColumnCount = 2;
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 250F));
            _tableLayoutPanel.Controls.Add(_buttonPanel2, 0, 5);
            _tableLayoutPanel.Controls.Add(_xyPanel2, 1, 4);
            _tableLayoutPanel.Controls.Add(_pointsListBox2, 0, 4);
            _tableLayoutPanel.Controls.Add(_xyPanel1, 1, 1);
            _tableLayoutPanel.Controls.Add(_buttonPanel1, 1, 2);
            _tableLayoutPanel.Controls.Add(_pointsListBox1, 0, 1);
            _tableLayoutPanel.Controls.Add(checkBox1, 0, 0);
            _tableLayoutPanel.Controls.Add(checkBox2, 0, 3);
            _tableLayoutPanel.Controls.Add(_panelButton, 0, 6);
            _tableLayoutPanel.Dock = DockStyle.Fill;
            _tableLayoutPanel.Location = new Point(0, 0);
            _tableLayoutPanel.Name = "_tableLayoutPanel";
            _tableLayoutPanel.RowCount = 7;
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 15F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 35F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 15F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 35F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            _tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            _tableLayoutPanel.Size = new Size(380, 400);
            _tableLayoutPanel.TabIndex = 2;
            // 
            // _buttonPanel2
            // 
            _buttonPanel2.Dock = DockStyle.Fill;
            _buttonPanel2.Location = new Point(133, 251);
            _buttonPanel2.Name = "_buttonPanel2";
            _buttonPanel2.Size = new Size(244, 106);
            _buttonPanel2.TabIndex = 9;
            // 
            // _xyPanel2
            // 
            _xyPanel2.Controls.Add(_numericUpDownY2);
            _xyPanel2.Controls.Add(_numericUpDownX2);
            _xyPanel2.Controls.Add(label3);
            _xyPanel2.Controls.Add(label4);
            _xyPanel2.Dock = DockStyle.Fill;
            _xyPanel2.Location = new Point(133, 203);
            _xyPanel2.Name = "_xyPanel2";
            _xyPanel2.Size = new Size(244, 42);
            _xyPanel2.TabIndex = 8;
            // 
            // _numericUpDownY2
            // 
            _numericUpDownY2.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            _numericUpDownY2.Location = new Point(90, 11);
            _numericUpDownY2.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            _numericUpDownY2.Name = "_numericUpDownY2";
            _numericUpDownY2.Size = new Size(48, 20);
            _numericUpDownY2.TabIndex = 8;
            // 
            // _numericUpDownX2
            // 
            _numericUpDownX2.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            _numericUpDownX2.Location = new Point(20, 11);
            _numericUpDownX2.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            _numericUpDownX2.Name = "_numericUpDownX2";
            _numericUpDownX2.Size = new Size(48, 20);
            _numericUpDownX2.TabIndex = 7;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(74, 15);
            label3.Name = "label3";
            label3.Size = new Size(17, 13);
            label3.TabIndex = 1;
            label3.Text = "Y:";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(5, 15);
            label4.Name = "label4";
            label4.Size = new Size(17, 13);
            label4.TabIndex = 0;
            label4.Text = "X:";
            // 
            // _pointsListBox2
            // 
            _pointsListBox2.Dock = DockStyle.Fill;
            _pointsListBox2.FormattingEnabled = true;
            _pointsListBox2.Location = new Point(5, 203);
            _pointsListBox2.Margin = new Padding(5, 3, 3, 3);
            _pointsListBox2.Name = "_pointsListBox2";
            _tableLayoutPanel.SetRowSpan(_pointsListBox2, 2);
            _pointsListBox2.Size = new Size(122, 154);
            _pointsListBox2.TabIndex = 2;
            _pointsListBox2.MouseClick += _pointsListBox_MouseClick;
            _pointsListBox2.SelectedIndexChanged += _pointsListBox2_SelectedIndexChanged;
            // 
            // _buttonPanel1
            // 
            _buttonPanel1.Dock = DockStyle.Fill;
            _buttonPanel1.Location = new Point(133, 71);
            _buttonPanel1.Name = "_buttonPanel1";
            _buttonPanel1.Size = new Size(244, 106);
            _buttonPanel1.TabIndex = 5;
            // 
            // _pointsListBox1
            // 
            _pointsListBox1.Dock = DockStyle.Fill;
            _pointsListBox1.FormattingEnabled = true;
            _pointsListBox1.Location = new Point(5, 23);
            _pointsListBox1.Margin = new Padding(5, 3, 3, 3);
            _pointsListBox1.Name = "_pointsListBox1";
            _tableLayoutPanel.SetRowSpan(_pointsListBox1, 2);
            _pointsListBox1.Size = new Size(122, 154);
            _pointsListBox1.TabIndex = 3;
            _pointsListBox1.MouseClick += _pointsListBox_MouseClick;
            _pointsListBox1.SelectedIndexChanged += _pointsListBox1_SelectedIndexChanged;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(5, 1);
            checkBox1.Margin = new Padding(5, 1, 3, 3);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(79, 16);
            checkBox1.TabIndex = 10;
            checkBox1.Text = "Limit Line 1";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // checkBox2
            // 
            checkBox2.AutoSize = true;
            checkBox2.Location = new Point(5, 181);
            checkBox2.Margin = new Padding(5, 1, 3, 3);
            checkBox2.Name = "checkBox2";
            checkBox2.Size = new Size(79, 16);
            checkBox2.TabIndex = 11;
            checkBox2.Text = "Limit Line 2";
            checkBox2.UseVisualStyleBackColor = true;
            checkBox2.CheckedChanged += checkBox2_CheckedChanged;
            // 
            // _panelButton
            // 
            _tableLayoutPanel.SetColumnSpan(_panelButton, 2);
            _panelButton.Dock = DockStyle.Fill;
            _panelButton.Location = new Point(3, 363);
            _panelButton.Name = "_panelButton";
            _panelButton.Size = new Size(374, 34);
            _panelButton.TabIndex = 12;
            // 
            // AddPointsControl
            // 
            Controls.Add(this._tableLayoutPanel);
            MaximumSize = new Size(380, 400);
            MinimumSize = new Size(380, 400);
            Name = "AddPointsControl";
            Size = new Size(380, 400);
            _xyPanel1.ResumeLayout(false);
            _xyPanel1.PerformLayout();
            ((ISupportInitialize)_numericUpDownY1).EndInit();
            ((ISupportInitialize)_numericUpDownX1).EndInit();
            _tableLayoutPanel.ResumeLayout(false);
            _tableLayoutPanel.PerformLayout();
            _xyPanel2.ResumeLayout(false);
            _xyPanel2.PerformLayout();
            ((ISupportInitialize)_numericUpDownY2).EndInit();
            ((ISupportInitialize)_numericUpDownX2).EndInit();
            ResumeLayout(false);

        }
    }
}
