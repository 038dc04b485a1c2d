/*
 * Combines a battery gauge and a mains-power indicator into one 309x65 panel. Callers push state
 * in through setOnMains and updateBatteryState, which forward to the two child controls. Both
 * children are created only in InitializeComponent, so the constructor must run it before either
 * method is used.
 */
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace RenviNix.Tabs.Battery
{
    public class CustomPowerControl : UserControl
    {
        public CustomPowerControl()
        {
            // Buffered user painting inside WM_PAINT cuts flicker, and ResizeRedraw repaints the
            // whole control after a size change.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.FixedWidth | ControlStyles.FixedHeight, true);

            InitializeComponent();
        }

       

        /// <summary>
        /// Hiding rather than removing the indicator keeps its slot at x=226 reserved.
        /// </summary>
        public void setOnMains(bool onMains)
        {
            if (onMains)
            {
                onMainsControl.Show();
            }
            else
            {
                onMainsControl.Hide();
            }
        }

        /// <summary>
        /// Passes the value through unchanged, with no range check here.
        /// </summary>
        public void updateBatteryState(uint value)
        {
            customBatteryControl.UpdateBatteryState(value);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private CustomBatteryControl customBatteryControl;
        private OnMainsControl onMainsControl;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.onMainsControl = new Calvoro.CB.SDT.SDK.Controls.OnMainsControl();
            this.customBatteryControl = new RenviNix.Tabs.Battery.CustomBatteryControl();
            this.SuspendLayout();
            // 
            // onMainsControl
            // 
            this.onMainsControl.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.onMainsControl.Location = new System.Drawing.Point(226, 0);
            this.onMainsControl.Name = "onMainsControl";
            this.onMainsControl.Size = new System.Drawing.Size(83, 65);
            this.onMainsControl.TabIndex = 1;
            // 
            // customBatteryControl
            // 
            this.customBatteryControl.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.customBatteryControl.Location = new System.Drawing.Point(0, 0);
            this.customBatteryControl.Name = "customBatteryControl";
            this.customBatteryControl.Padding = new System.Windows.Forms.Padding(0, 5, 2, 0);
            this.customBatteryControl.Size = new System.Drawing.Size(118, 65);
            this.customBatteryControl.TabIndex = 0;
            // 
            // PowerControl
            // 
            this.BackColor = GlobalUI.ControlConstants.WindowColor;
            this.Controls.Add(this.onMainsControl);
            this.Controls.Add(this.customBatteryControl);
            this.Name = "PowerControl";
            this.Size = new System.Drawing.Size(309, 65);
            this.ResumeLayout(false);
        }


        #endregion
    }
}
