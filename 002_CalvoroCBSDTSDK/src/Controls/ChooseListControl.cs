/*
 * Shows a heading followed by a vertical list of clickable text labels, keeping at most one of
 * them underlined as the current choice. The constructor builds one label per item and selects the
 * first one. Later clicks go through SelectItem, which restores the previous label's font,
 * underlines the clicked one and raises ItemChanged with its text. Because the first selection
 * happens inside the constructor, no outside handler can be attached yet when it fires.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class ChooseListControl : UserControl
    {
        /// <summary>
        /// Vertical step in pixels between item labels; the counter is advanced before each label
        /// is placed, so the first item lands at y=80, the second at 120, and so on.
        /// </summary>
        private const int DistanceY = 40;

        private Label selectedLabel;

        private System.ComponentModel.IContainer components = null;
        private Label labelChoose;

        public event EventHandler<CustomEventArgs<string>> ItemChanged;
        
        public ChooseListControl(List<string> items)
        {            
            InitializeComponent();

            this.labelChoose.Font = GlobalUI.FontsManager.Lato8;
            this.labelChoose.UseCompatibleTextRendering = true;

            int currentDistance = DistanceY;

            foreach (string itemName in items)
            {
                Label label = new Label();
                Controls.Add(label);

                label.Text = itemName;
                currentDistance += DistanceY;
                label.Location = new Point(10, currentDistance);
                label.Font = GlobalUI.FontsManager.Lato8;
                label.UseCompatibleTextRendering = true;

                label.Click += ChooseLabel_Click;

                // Only the first item is selected here; an empty list leaves selectedLabel null
                // and nothing underlined.
                if (this.selectedLabel == null)
                {
                    SelectItem(label);
                }
            }
        }

        void ChooseLabel_Click(object sender, EventArgs e)
        {            
            SelectItem(sender as Label);
        }

        private void SelectItem(Label item)
        {
            // The previous label is reset before switching, so only one label is ever underlined.
            if (this.selectedLabel != null)
            {
                this.selectedLabel.Font = GlobalUI.FontsManager.Lato8;
                this.selectedLabel.UseCompatibleTextRendering = true;
            }
                        
            this.selectedLabel = item;
            item.Font = GlobalUI.FontsManager.Lato8Underline;
            item.UseCompatibleTextRendering = true;

            if (ItemChanged != null)
            {
                CustomEventArgs<string> arg = new CustomEventArgs<string>(this.selectedLabel.Text);
                ItemChanged(this, arg);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The children are copied into a separate list before disposing them, because
                // disposing a child can remove it from the live Controls collection while it is
                // being enumerated.
                foreach (object ctrl in new System.Collections.ArrayList(this.Controls))
                {
                    Control control = ctrl as Control;

                    if (control is Label)
                    {
                        ((Control)(control as Label)).Click -= ChooseLabel_Click;
                    }

                    control.Dispose();
                }

                this.Controls.Clear();
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelChoose = new Label();
            this.SuspendLayout();
            // 
            // labelChoose
            // 
            this.labelChoose.Location = new Point(3, 9);
            this.labelChoose.Name = "labelChoose";
            this.labelChoose.Size = new Size(141, 13);
            this.labelChoose.TabIndex = 4;
            this.labelChoose.Text = "CHOOSE YOUR CONTROL";
            this.labelChoose.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ChooseListControl
            // 
            this.AutoSize = true;
            this.Controls.Add(this.labelChoose);
            this.MinimumSize = new Size(142, 0);
            this.Name = "ChooseListControl";
            this.Size = new Size(160, 209);
            this.ResumeLayout(false);
        }
    }
}
