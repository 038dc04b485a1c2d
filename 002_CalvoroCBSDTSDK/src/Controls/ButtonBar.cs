/*
 * A Windows Forms strip of image buttons in which each button is a PictureBox keyed by a string
 * type, with its off and on images loaded from files under ImagePath. Callers register buttons
 * through AddButton, so ImagePath must be set first, because the off image is loaded there. A
 * button is selected by a click, by SelectButton, or on Load, which picks the first visible
 * button. Selecting swaps the images and raises ButtonSelected. Hover state lives in each button's
 * Tag and is drawn as a ring in Paint. ShowHideButton raises ButtonVisibilityChanged, then
 * repositions the buttons and resizes the bar.
 */
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.IO;
  using System.Windows.Forms;

  public class ButtonBar : UserControl
  {
    #region Events

    public event EventHandler<CustomEventArgs<string>> ButtonSelected;

    public event EventHandler<CustomEventArgs<KeyValuePair<string, bool>>> ButtonVisibilityChanged;

    #endregion

    #region Fields

    private const int ButtonWidth = 102;
    private const int ButtonHeight = 92;
    private const int LeftPaddind = 20;
    private const int UpPaddind = 10;

    /// <summary>
    /// Keyed by button name; Dictionary.Add throws on a duplicate type, so a repeated AddButton
    /// fails before any PictureBox is created.
    /// </summary>
    private Dictionary<string, BtnImages> btnImages = new Dictionary<string, BtnImages>();

    private byte _visibleButtonCount;
    /// <summary>
    /// Holds the TabIndex of the selected button; Clear sets it to -1 so that no button matches it.
    /// </summary>
    private int selButtonIndex;
    private PictureBox selectedButton;

    #endregion // Fields

    #region Constructors and destructors

    public ButtonBar()
    {
      InitializeComponent();
      BackColor = ControlConstants.ButtonBarColor;
    }

    #endregion // Constructors and destructors

    #region Properties

    public string ImagePath { get; set; }

    #endregion // Properties

    #region Public methods

    public virtual void AddButton(string buttonType, BtnImages images, bool visible)
    {
      btnImages.Add(buttonType, images);
      if (visible)
      {
        _visibleButtonCount++;
      }

      int cnt = Controls.Count;

      PictureBox btn = new PictureBox();
      btn.BackColor = Color.Transparent;
      // Only visible buttons advance the count, so the first visible button lands at x=50 and the
      // second at x=152, while a hidden button shares the slot of the last visible one.
      btn.Location = new Point(ButtonWidth * (_visibleButtonCount - 1) + 50, 0);
      btn.Padding = new Padding(LeftPaddind, UpPaddind, 0, 0);
      btn.Size = new Size(ButtonWidth, ButtonHeight);
      // TabIndex equals the number of controls already present and serves as the button's identity
      // in SelectBtn and Button_Paint.
      btn.TabIndex = cnt;
      // The name is the key for both Controls.Find and the btnImages lookup.
      btn.Name = buttonType.ToString();
      btn.Visible = visible;
      ActivateBtn(btn, false);
      btn.Click += Button_Click;
      btn.MouseHover += Button_MouseHover;
      btn.MouseLeave += Button_MouseLeave;
      btn.Paint += Button_Paint;
      Controls.Add(btn);
    }

    void Button_Paint(object sender, PaintEventArgs e)
    {
      PictureBox btn = sender as PictureBox;
      // The ring is drawn only while the hover flag in Tag is true and the button is not the
      // selected one, inset by the paddings so it sits inside the image area.
      if ((btn.Tag is bool ? (bool)btn.Tag : false) && selButtonIndex != btn.TabIndex)
      {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (Pen p = new Pen(ControlConstants.ButtonTextColor, 3))
        {
          e.Graphics.DrawEllipse(p, LeftPaddind, UpPaddind, btn.Width - LeftPaddind - 2, btn.Height - UpPaddind - 2);
        }
      }
    }
    void Button_MouseLeave(object sender, EventArgs e)
    {
      PictureBox btn = sender as PictureBox;
      if (btn != null)
      {
        btn.Tag = false;
        btn.Invalidate();
      }
    }

    void Button_MouseHover(object sender, EventArgs e)
    {
      PictureBox btn = sender as PictureBox;
      if (btn != null)
      {
        btn.Tag = true;
        btn.Invalidate();
      }
    }

    public virtual void SelectButton(string type)
    {
      // Find searches child controls too; an unknown type yields an empty array, and indexing it
      // throws.
      var btn = Controls.Find(type.ToString(), true)[0] as PictureBox;
      if (btn != null)
      {
        SelectBtn(btn);
      }
    }

    public virtual void ShowHideButton(string type, bool show)
    {
      var btn = Controls.Find(type, true)[0] as PictureBox;

      if (btn != null)
      {
        btn.Visible = show;
        RaiseButtonVisibilityChangedEvent(type, btn.Visible);
        RelocateButtons();
      }

      UpdateSize();
    }

    private void RelocateButtons()
    {
      byte visibleButtonCount = 0;

      // The count is incremented before the location is set, so here the first visible button
      // lands at x=102. For visible, hidden, visible buttons the positions are 102, 102 and 204.
      foreach (Control control in Controls)
      {
        var btn = control as PictureBox;

        if (btn.Visible)
        {
          visibleButtonCount++;
        }

        if (btn != null)
        {
          btn.Location = new Point(ButtonWidth * visibleButtonCount, 0);
        }
      }

      _visibleButtonCount = visibleButtonCount;
    }

    public void UpdateSize()
    {
      // Example: three visible buttons with Padding.Left 20 and vertical padding 10 give a width
      // of 50+3×122=416 and a height of 102; MinimumSize pins that size.
      this.Size = new Size(50 + (_visibleButtonCount * (ButtonWidth + Padding.Left)), ButtonHeight + Padding.Vertical);
      MinimumSize = Size;
    }

    public void Clear()
    {
      // Disposing a child control removes it from its parent, so the loop walks backward to keep
      // the indexes valid.
      for (int i = Controls.Count - 1; i >= 0; i--)
      {
        Controls[i].Dispose();
      }

      Controls.Clear();
      btnImages.Clear();
      _visibleButtonCount = 0;
      selButtonIndex = -1;
      selectedButton = null;
    }

    #endregion // Public methods


    #region Private methods

    private void SelectBtn(PictureBox button)
    {
      // Reselecting the current button changes nothing and raises no event.
      if (selButtonIndex != button.TabIndex)
      {
        if (selectedButton != null)
        {
          ActivateBtn(this.selectedButton, false);
        }

        selButtonIndex = button.TabIndex;
        selectedButton = button;
        ActivateBtn(button, true);
        RaiseButtonSelectedEvent(button.Name);
      }
    }

    private void ActivateBtn(PictureBox button, bool activate)
    {
      BtnImages images = null;
      // A button without registered images keeps whatever image it already has.
      btnImages.TryGetValue(button.Name, out images);
      if (images != null)
      {
        string imageName = images.ImageOff;
        if (activate)
          imageName = images.ImageOn;

        button.Image = Image.FromFile(Path.Combine(ImagePath, imageName));
      }
    }

    private void RaiseButtonSelectedEvent(string selTabType)
    {
      // Copying the delegate first keeps a handler removed between the check and the call from
      // causing a null call.
      var handle = ButtonSelected;
      if (handle != null)
      {
        var eventArgs = new CustomEventArgs<string>(selTabType);
        handle(this, eventArgs);
      }
    }

    private void RaiseButtonVisibilityChangedEvent(string selTabType, bool visible)
    {
      if (ButtonVisibilityChanged != null)
      {
        var eventArgs = new CustomEventArgs<KeyValuePair<string, bool>>(new KeyValuePair<string, bool>(selTabType, visible));
        ButtonVisibilityChanged(this, eventArgs);
      }
    }

    private void Button_Click(object sender, EventArgs e)
    {
      PictureBox btn = sender as PictureBox;
      if (btn != null)
      {
        SelectBtn(btn);
      }
    }

    private void ButtonBar_Load(object sender, EventArgs e)
    {
      // Set the first visible tab selected
      if (Controls.Count > 0)
      {
        // Bypasses SelectBtn and raises both events for the first visible button in Controls order
        // only, even when its TabIndex already matches selButtonIndex.
        for (int i = 0; i < Controls.Count; i++)
        {
          var btn = Controls[i] as PictureBox;
          if (btn != null)
          {
            if (btn.Visible)
            {
              ActivateBtn(btn, true);
              selButtonIndex = btn.TabIndex;
              selectedButton = btn;
              RaiseButtonSelectedEvent(btn.Name);
              RaiseButtonVisibilityChangedEvent(btn.Name, btn.Visible);
              return;
            }
          }
        }

        // If no active buttons found, no event triggered
      }
    }

    #endregion

    #region Windows Forms component methods

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Click handlers are detached from a copied list because disposing a child alters Controls;
      // errors while disposing children are swallowed so that base.Dispose still runs.
      Load -= this.ButtonBar_Load;
      try
      {
        if (disposing)
        {
          foreach (Control ctrl in new System.Collections.ArrayList(Controls))
          {
            var btn = ctrl as Control;
            if (btn is PictureBox)
              (btn as PictureBox).Click -= this.Button_Click;
            btn.Dispose();
          }

          Controls.Clear();
        }
      }
      catch
      {
      }

      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// This method is required for Windows Forms designer support.
    /// </summary>
    private void InitializeComponent()
    {
      SuspendLayout();

      BackColor = ControlConstants.ButtonBarColor;
      Margin = new Padding(0);
      Name = "ButtonBar";
      Padding = new Padding(ButtonBar.LeftPaddind, 5, ButtonBar.LeftPaddind, 5);  // top and bottom are used in UpdateSize()
      Size = new Size(250, 83);
      Load += new EventHandler(this.ButtonBar_Load);

      ResumeLayout(false);
    }
    #endregion

    #region Fields

    private System.ComponentModel.IContainer components;
    #endregion
  }
}
