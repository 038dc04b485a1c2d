/*
 * Shows a tabbed view of analog bus codes and passes read values and tab changes between its
 * panels and whoever subscribes to its events. The constructor builds the layout and always adds
 * an H Codes tab; it adds an IB Codes tab only when the communication type is not BleRaspberry.
 * Leaving a tab raises StopReadData, and selecting one raises UpdateReadData with the new tab
 * index. UpdateView sends each keyed value to the panel or panels that show its frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK;
using Calvoro.CB.SDT.SDK.Controls;
using Calvoro.CB.SDT.SDK.Logging;
using Calvoro.CB.SDT.SDK.MVP;

namespace RenviNix.Tabs.Controls
{
    public class ControlsAnalogView : SDTView
    {
        private OpenBusPanelHAnalog openBusPanel1;
        /// <summary>
        /// Stays null when the IB Codes tab is not created, so every use goes through a
        /// null-conditional call.
        /// </summary>
        private OpenBusPanelIB openBusPanel3;
        private CalvoroTabControl tabControl;

        /// <summary>
        /// Carries the selected tab index in the order tabs were added, so 0 is H Codes and 1 is IB
        /// Codes when that tab exists.
        /// </summary>
        public EventHandler<uint> UpdateReadData;
        public EventHandler StopReadData;

        public ControlsAnalogView()
        {
            InitializeComponent();
            titleLabel.Font = GlobalUI.FontsManager.LatoBold18;
            titleLabel.UseCompatibleTextRendering = true;
            // The version is appended before tabControl.Title copies the label text, so the tab
            // control's title includes it.
            titleLabel.Text += $" v{SDTGlobal.VersionMajor}.{SDTGlobal.VersionMinor}";
            labelNote.Font = GlobalUI.FontsManager.Lato9;
            labelNote.UseCompatibleTextRendering = true;

            tabControl = new CalvoroTabControl();
            tabControl.LeaveActiveTab += LeaveActiveTabHandler;
            tabControl.ActiveTabChanged += ActiveTabChangedHandler;
            tabControl.Title = titleLabel.Text;
            openBusPanel1 = new OpenBusPanelHAnalog(true);
            tabControl.AddTab("H Codes", openBusPanel1);
            if (SDTGlobal.CommunicationType != GlobalCommunication.CommunicationTypeEnum.BleRaspberry)
            {
                openBusPanel3 = new OpenBusPanelIB(true);
                tabControl.AddTab("IB Codes", openBusPanel3);
            }
            mainPanel.Controls.Add(tabControl);
            tabControl.Dock = DockStyle.Fill;
        }

        private void LeaveActiveTabHandler(object sender, EventArgs e)
        {
            // Raised with null event args, so subscribers must not read them.
            StopReadData?.Invoke(this, null);
        }

        private void ActiveTabChangedHandler(object sender, EventArgs e)
        {
            // With no subscriber, the tab change is not reported and the index is not read.
            if (UpdateReadData != null)
            {
                uint i = (uint)tabControl.SelectedTabIndex;
                UpdateReadData(this, i);
            }
        }

        public void UpdateView(Dictionary<MELVALINDataValueType, uint> values)
        {
            foreach (var item in values)
            {
                switch (item.Key)
                {
                    case MELVALINDataValueType.FrameHB:
                        openBusPanel1.UpdateData(Frames.FrameHB, item.Value);
                        break;
                    // Both power request kinds update the H panel and, when present, the IB panel
                    // with the same value.
                    case MELVALINDataValueType.PowerRequest:
                    case MELVALINDataValueType.PowerRequestBLE:
                        SDTLogger.Debug($"Update PowerRequest to {item.Value}");
                        openBusPanel1.UpdateData(Frames.PowerRequest, item.Value);
                        openBusPanel3?.UpdateData(Frames.PowerRequest, item.Value);
                        break;
                    case MELVALINDataValueType.ICodeStatus:
                        openBusPanel3?.UpdateData(Frames.ICodes, item.Value);
                        break;
                    case MELVALINDataValueType.BCodeStatus:
                        openBusPanel3?.UpdateData(Frames.BCodes, item.Value);
                        break;
                    // Keys with no matching panel are ignored, so an empty dictionary changes
                    // nothing.
                    default: break;
                }
            }
        }

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            topPanel = new Panel();
            titleLabel = new Label();
            mainPanel = new Panel();
            bottomPanel = new Panel();
            labelNote = new Label();
            topPanel.SuspendLayout();
            bottomPanel.SuspendLayout();
            SuspendLayout();
            // 
            // topPanel
            // 
            topPanel.Controls.Add(titleLabel);
            topPanel.Dock = DockStyle.Top;
            topPanel.Location = new Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(645, 55);
            topPanel.TabIndex = 8;
            // 
            // titleLabel
            // 
            titleLabel.AutoSize = true;
            titleLabel.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold);
            titleLabel.Location = new Point(22, 17);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new Size(534, 36);
            titleLabel.TabIndex = 2;
            titleLabel.Text = "Contoso Analog Controls Input-Output";
            // 
            // mainPanel
            // 
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new Point(0, 55);
            mainPanel.Name = "mainPanel";
            mainPanel.Padding = new Padding(20, 10, 20, 10);
            mainPanel.Size = new Size(645, 207);
            mainPanel.TabIndex = 5;
            // 
            // bottomPanel
            // 
            bottomPanel.Controls.Add(labelNote);
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Location = new Point(0, 262);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Size = new Size(645, 23);
            bottomPanel.TabIndex = 9;
            // 
            // labelNote
            // 
            labelNote.AutoSize = true;
            labelNote.Location = new Point(25, 7);
            labelNote.Name = "labelNote";
            labelNote.Size = new Size(581, 20);
            labelNote.TabIndex = 6;
            labelNote.Text = "Contoso is not liable for any damage or accidents caused by misuse of Service Data Tool";
            // 
            // ControlsAnalogView
            // 
            Controls.Add(mainPanel);
            Controls.Add(bottomPanel);
            Controls.Add(topPanel);
            Name = "ControlsAnalogView";
            Size = new Size(645, 285);
            topPanel.ResumeLayout(false);
            topPanel.PerformLayout();
            bottomPanel.ResumeLayout(false);
            bottomPanel.PerformLayout();
            ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Panel bottomPanel;
        private System.Windows.Forms.Label labelNote;

        #endregion Dispose
    }
}
