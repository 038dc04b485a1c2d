/*
 * Wraps a drop-down-list ComboBox and a flat button in a bordered user control. The combo fills
 * the area and the button docks right, both inside a one-pixel padding where the Paint handler
 * draws the solid border. Clicking the button opens the list. When the selection changes, the
 * combo's text is copied into Text and sent out through SelectedValueChanged. Dispose detaches the
 * handlers wired up by the constructor and InitializeComponent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
  public class BorderFlatComboBox : UserControl
  {
    private System.ComponentModel.IContainer components;
    private ComboBox comboBox;
    private Button dropBtn;

    /// <summary>
    /// Write-only: clears the current text and all items, then adds each string in order, so
    /// duplicates stay as separate entries.
    /// </summary>
    public List<string> Items
    {
      set
      {
        comboBox.ResetText();
        comboBox.Items?.Clear();
        foreach (string s in value)
        {
          comboBox.Items.Add(s);
        }
      }
    }

    public Font Font
    {
      set
      {
        comboBox.Font = value;
      }
    }

    public override string Text
    {
      get
      {
        return base.Text;
      }
      set
      {
        base.Text = value;
        comboBox.Text = value;
      }
    }

    /// <summary>
    /// Index of the selected item, or -1 when none; ComboBox throws ArgumentOutOfRangeException for
    /// a value below -1 or past the last item.
    /// </summary>
    public int Selected
    {
      get
      {
        return comboBox.SelectedIndex;
      }
      set
      {
        comboBox.SelectedIndex = value;
      }
    }

    public event EventHandler<CustomEventArgs<string>> SelectedValueChanged;

    public BorderFlatComboBox()
    {
      InitializeComponent();
      dropBtn.UseCompatibleTextRendering = true;
      dropBtn.Font = FontsManager.Lato8;
      dropBtn.ForeColor = ControlConstants.ButtonTextColor;
      dropBtn.BackColor = ControlConstants.ButtonColor;
      // UserPaint with double buffering lets the Paint handler draw the frame without flicker, and
      // the Resize handler repaints it at the new size.
      SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
      UpdateStyles();
      Paint += comboBox_Paint;
    }

    private void comboBox_Paint(object sender, PaintEventArgs e)
    {
      ControlPaint.DrawBorder(e.Graphics, ClientRectangle, ControlConstants.BorderColor, ButtonBorderStyle.Solid);
    }

    private void dropBtn_Click(object sender, EventArgs e)
    {
      comboBox.DroppedDown = true;
    }

    private void BorderFlatComboBox_Resize(object sender, EventArgs e)
    {
      this.Refresh();
    }

    private void comboBox_SelectedValueChanged(object sender, EventArgs e)
    {
      Text = comboBox.Text;
      // Listeners get the selected item's text, not its index; read Selected for the index.
      this.SelectedValueChanged?.Invoke(this, new CustomEventArgs<string>(Text));
    }

    private void ComboBoxOnTextChanged(object sender, EventArgs e)
    {
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Paint -= comboBox_Paint;
        comboBox.SelectedValueChanged -= this.comboBox_SelectedValueChanged;
        dropBtn.Click -= this.dropBtn_Click;
        Resize -= BorderFlatComboBox_Resize;
      }
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    private void InitializeComponent()
    {
      this.comboBox = new System.Windows.Forms.ComboBox();
      this.dropBtn = new System.Windows.Forms.Button();
      this.SuspendLayout();
      this.comboBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.comboBox.Font = FontsManager.Lato7;
      this.comboBox.FormattingEnabled = true;
      this.comboBox.Location = new System.Drawing.Point(1, 1);
      this.comboBox.Margin = new System.Windows.Forms.Padding(0);
      this.comboBox.Name = "comboBox";
      this.comboBox.Size = new System.Drawing.Size(177, 20);
      this.comboBox.TabIndex = 0;
      this.comboBox.SelectedValueChanged += new System.EventHandler(this.comboBox_SelectedValueChanged);
      // 
      // dropBtn
      // 
      this.dropBtn.AutoSize = true;
      this.dropBtn.Dock = System.Windows.Forms.DockStyle.Right;
      this.dropBtn.FlatAppearance.BorderSize = 0;
      this.dropBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.dropBtn.Location = new System.Drawing.Point(151, 1);
      this.dropBtn.Margin = new System.Windows.Forms.Padding(1);
      this.dropBtn.Name = "dropBtn";
      this.dropBtn.Size = new System.Drawing.Size(27, 28);
      this.dropBtn.TabIndex = 1;
      this.dropBtn.Text = "V";
      this.dropBtn.UseVisualStyleBackColor = true;
      this.dropBtn.Click += new System.EventHandler(this.dropBtn_Click);
      // 
      // BorderFlatComboBox
      // 
      this.Controls.Add(this.dropBtn);
      this.Controls.Add(this.comboBox);
      this.Name = "BorderFlatComboBox";
      this.Padding = new System.Windows.Forms.Padding(1);
      this.Size = new System.Drawing.Size(179, 30);
      Resize += new System.EventHandler(this.BorderFlatComboBox_Resize);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
