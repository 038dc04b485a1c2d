/*
 * Draws a radio-style option: a pair of circles painted at the control's left and a label placed
 * to their right. Pressing the mouse on an unselected control sets Selected, which repaints it,
 * and flags the press; the matching mouse-up raises ButtonSelected once and clears the flag. The
 * control never clears its own selection, so setting Selected to false is left to the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
  public class CustomRadioButton : UserControl
  {
    public EventHandler ButtonSelected;
    private bool SendButtonSellected;
    private bool selected;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label;

    public bool Selected
    {
      get
      {
        return selected;
      }
      set
      {
        selected = value;
        Refresh();
      }
    }

    public string OptionText
    {
      get
      {
        return label.Text;
      }
      set
      {
        label.Text = value;
      }
    }

    public Font Font
    {
      set
      {
        label.Font = value;
      }
    }


    /// <summary>
    /// The outer ring spans 3 to 20 on each axis and the inner ring spans 9 to 14, so both centre
    /// on 11.5 and the rings are concentric.
    /// </summary>
    private readonly Rectangle externalCircle = new Rectangle(3, 3, 17, 17);

    private readonly Rectangle innerCircle = new Rectangle(9, 9, 5, 5);

    public CustomRadioButton()
    {
      InitializeComponent();
      label.UseCompatibleTextRendering = true;
      label.AutoSize = true;
      // Forwards a label click as the control's Click; presses on the label do not reach this
      // control's MouseDown, so they do not change Selected.
      label.Click += new EventHandler(this.label_Click);
    }

    void label_Click(object sender, EventArgs e)
    {
      OnClick(EventArgs.Empty);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      SuspendLayout();
      base.OnPaint(e);
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      using (Pen pen = new Pen(Color.Black, 1))
      {
        // When selected, the outer circle is filled with the button colour before the black
        // outlines are drawn on top of it.
        if (selected)
        {
          using (SolidBrush brush = new SolidBrush(ControlConstants.ButtonColor))
          {
            e.Graphics.FillEllipse(brush, externalCircle);
          }
        }
        e.Graphics.DrawEllipse(pen, externalCircle);
        e.Graphics.DrawEllipse(pen, innerCircle);
      }
      ResumeLayout();
    }

    private void CustomRadioButton_MouseDown(object sender, MouseEventArgs e)
    {
      if (!Selected)
      {
        SendButtonSellected = true;
        Selected = true;
      }
    }

    private void CustomRadioButton_MouseUp(object sender, MouseEventArgs e)
    {
      if (this.ButtonSelected != null && SendButtonSellected)
      {
        // Raised with null event args.
        ButtonSelected(this, null);
        SendButtonSellected = false;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        label.Click -= this.label_Click;
        this.MouseDown -= this.CustomRadioButton_MouseDown;
        this.MouseUp -= this.CustomRadioButton_MouseUp;
      }
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.label = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label
      // 
      this.label.AutoSize = true;
      this.label.Location = new System.Drawing.Point(33, 4);
      this.label.Name = "label";
      this.label.Size = new System.Drawing.Size(29, 13);
      this.label.TabIndex = 0;
      this.label.Text = "label";
      // 
      // CustomRadioButton
      // 
      this.AutoSize = true;
      this.Controls.Add(this.label);
      this.Name = "CustomRadioButton";
      this.Size = new System.Drawing.Size(65, 22);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CustomRadioButton_MouseDown);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CustomRadioButton_MouseUp);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

  }
}
