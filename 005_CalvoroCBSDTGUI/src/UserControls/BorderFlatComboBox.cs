using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.GUI.UserControls
{
    public class BorderFlatComboBox : UserControl
    {

        /// <summary>
        /// Set a custom list of items.
        /// </summary>
        public List<string> Items
        {
            set
            {
                // Items are appended to what the list already holds and nothing is cleared, so
                // setting the list twice keeps both sets of items.
                foreach (string item in value)
                {
                    comboBox.Items.Add(item);
                }
            }
        }
        /// <summary>
        /// Sets a custom font for every item.
        /// </summary>
        public new Font Font
        {
            set
            {
                // Only the drop-down list gets this font; the label keeps its own font.
                this.comboBox.Font = value;
            }
        }
        /// <summary>
        ///  Gets or sets the text shown in the label.
        /// </summary>
        public override string Text { get { return base.Text; } set { base.Text = value; lblText.Text = value; } }

        /// <summary>
        /// Control's constructor.
        /// </summary>
        public BorderFlatComboBox()
        {
            this.InitializeComponent();
            this.dropBtn.UseCompatibleTextRendering = true;
            this.dropBtn.Font = GlobalUI.FontsManager.Lato9;
            this.dropBtn.BackColor = GlobalUI.ControlConstants.ButtonColor;
            this.dropBtn.ForeColor = Color.White;
            // The list must be owner-drawn or ComboBox_DrawItem is never raised.
            this.comboBox.DrawMode = DrawMode.OwnerDrawFixed;

            // The border is painted by this control itself, and ResizeRedraw repaints it whenever
            // the size changes.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.UpdateStyles();

            // The one-pixel Padding leaves a ring of this control uncovered by the child controls,
            // and the border is drawn in that ring.
            this.Paint += comboBox_Paint;
            this.comboBox.DrawItem += ComboBox_DrawItem;
        }

        /// <summary>
        /// On item draw event, used to customize the characteristic of the text in the item list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to draw, such as an empty list, and reading Items
            // with it would throw.
            if (e.Index < 0) return;

            // Get the item text
            string itemText = comboBox.Items[e.Index].ToString();

            // Set color for highlighted and non-selected items and fill item's background
            using (SolidBrush backgroundBrush = new SolidBrush((e.State & DrawItemState.Selected) == DrawItemState.Selected
                                    ? Color.LightGray // Highlighted background
                                    : this.BackColor)) // Non-selected background
            {
                // The control's BackColor is used rather than the inner combo box's, so the list
                // follows the colour set on this control.
                e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
            }

            // Draw text
            using (SolidBrush textBrush = new SolidBrush(this.ForeColor))
            {
                e.Graphics.DrawString(itemText, e.Font, textBrush, e.Bounds);
            }

            // Draw highlight box when focused
            e.DrawFocusRectangle();
        }


        /// <param name="e"></param>
        private void comboBox_Paint(object sender, PaintEventArgs e)
        {
            // Draw a border around the entire control
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, GlobalUI.ControlConstants.BorderColor, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// On drop button click event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dropBtn_Click(object sender, EventArgs e)
        {
            // This opens the list whatever the DropDownStyle is, unlike a click on the label.
            this.comboBox.DroppedDown = true;
        }

        /// <summary>
        /// Form's resize event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderFlatComboBox_Resize(object sender, EventArgs e)
        {

            this.Refresh();
        }
        /// <summary>
        /// On item selected value changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // The label shows the selection, because the label and button are added first and stay
            // in front of the inner combo box.
            this.Text = this.comboBox.Text;

            // Declare a local variable to avoid race conditions.
            EventHandler selectedValueChanged = SelectedValueChanged;

            // Check if at least one subscriber exists and raise the event.
            selectedValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Item selected value changed event handler.
        /// </summary>
        public event EventHandler SelectedValueChanged;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox = new ComboBox();
            this.dropBtn = new Button();
            this.lblText = new Label();
            this.SuspendLayout();

            // comboBox
            this.comboBox.FlatStyle = FlatStyle.Flat;
            this.comboBox.Font = new Font("Microsoft Sans Serif", 9F);
            this.comboBox.Name = "comboBox";
            this.comboBox.TabIndex = 0;
            this.comboBox.SelectedValueChanged += new EventHandler(this.comboBox_SelectedValueChanged);
            // 
            // dropBtn
            // 
            this.dropBtn.AutoSize = true;
            this.dropBtn.Dock = DockStyle.Right;
            this.dropBtn.FlatAppearance.BorderSize = 0;
            this.dropBtn.FlatStyle = FlatStyle.Flat;
            this.dropBtn.Name = "dropBtn";
            this.dropBtn.Size = new Size(25, 28);
            this.dropBtn.TabIndex = 1;
            this.dropBtn.Text = "V";
            this.dropBtn.UseVisualStyleBackColor = true;
            this.dropBtn.Click += new EventHandler(this.dropBtn_Click);
            // 
            // lblText
            // 
            this.lblText.BackColor = Color.WhiteSmoke;
            this.lblText.Dock = DockStyle.Fill;
            this.lblText.Font = new Font("Microsoft Sans Serif", 9F);
            this.lblText.ForeColor = Color.Black;
            this.lblText.Location = new Point(1, 1);
            this.lblText.Name = "lblText";
            this.lblText.Padding = new Padding(5, 0, 0, 0);
            this.lblText.TabIndex = 2;
            this.lblText.TextAlign = ContentAlignment.MiddleLeft;
            this.lblText.Click += new EventHandler(this.Surface_Click);

            //Control controls
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.dropBtn);
            this.Controls.Add(this.comboBox);
            this.MinimumSize = new Size(130, 25);
            this.MaximumSize = new Size(130, 25);
            this.Name = "BorderFlatComboBox";
            this.Padding = new Padding(1);
            this.Size = new Size(130, 25);
            this.Resize += new EventHandler(this.BorderFlatComboBox_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();
            this.AdjustDimension();
        }


        /// <summary>
        /// Adjust control invers width and location automatically.
        /// </summary>
        private void AdjustDimension()
        {
            // The label and button together fill the 128-pixel inner width of the 130-pixel
            // control, so the list ends up 126 pixels wide.
            this.comboBox.Width = this.lblText.Width + this.dropBtn.Width - 2;
            // The combo box's bottom is aligned with the label's bottom, so its list opens just
            // below the visible label.
            this.comboBox.Location = new Point() { X = 1, Y = lblText.Bottom - comboBox.Height };
        }

        private void Surface_Click(object sender, EventArgs e)
        {
            this.comboBox.Select();

            // With the default DropDown style a click on the label only gives focus.
            if (this.comboBox.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                this.comboBox.DroppedDown = true;
            }
        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private ComboBox comboBox;
        private System.Windows.Forms.Button dropBtn;
        private System.Windows.Forms.Label lblText;
    }
}
