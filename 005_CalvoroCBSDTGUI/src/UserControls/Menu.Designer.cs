namespace Calvoro.CB.SDT.GUI.UserControls
{
    public sealed partial class Menu
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            Clear();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tlpMenu = new TableLayoutPanel();
            SuspendLayout();
            //
            // tlpMenu
            //
            tlpMenu.AutoSize = true;
            tlpMenu.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tlpMenu.ColumnCount = 1;
            tlpMenu.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tlpMenu.Location = new Point(0, 0);
            tlpMenu.Margin = new Padding(0);
            tlpMenu.Name = "tlpMenu";
            tlpMenu.RowCount = 1;
            tlpMenu.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tlpMenu.Size = new Size(0, 0);
            tlpMenu.TabIndex = 0;
            //
            // Menu
            //
            BackColor = GlobalUI.ControlConstants.ButtonColor;
            Controls.Add(tlpMenu);
            ForeColor = GlobalUI.ControlConstants.ButtonTextColor;
            Name = "Menu";
            Size = new Size(133, 23);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TableLayoutPanel tlpMenu;

        /// <summary>
        /// Tab Control (CustomTabMenu)
        /// The underlaying layout is in the Designer file, the functionality is extended here
        /// </summary>
        public CustomTabMenu TabControl { get; set; }
    }
}
