using System.Drawing;
using System.Windows.Forms;
using Calvoro.CB.SDT.SDK.Controls;

namespace RenviNix.Tabs.Report
{
    partial class ReportView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Panel mainPanel;
        private System.Windows.Forms.Panel bottomPanel;
        private ReportTabControl tabControl;
        private System.Windows.Forms.Label labelNote;
        private SystemDataPanel systemDataPanel;
        private ServiceDataPanel serviceDataPanel;
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var control in new System.Collections.ArrayList(mainPanel.Controls))
                {
                    Control ctrl = control as Control;
                    if (ctrl is ReportTabControl repCtrl)
                        repCtrl.SaveReport -= OnSaveReport;
                    ctrl.Dispose();
                }
                mainPanel.Controls.Clear();

                foreach (var control in new System.Collections.ArrayList(Controls))
                {
                    Control ctrl = control as Control;
                    ctrl.Dispose();
                }
                Controls.Clear();
            }

            if (disposing && (components != null))
            {
                systemDataPanel.Dispose();
                serviceDataPanel.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kod wygenerowany przez Projektanta składników

        /// <summary> 
        /// Metoda wymagana do obsługi projektanta — nie należy modyfikować 
        /// jej zawartości w edytorze kodu.
        /// </summary>
        private void InitializeComponent()
        {
            titleLabel = new Label();
            topPanel = new Panel();
            mainPanel = new Panel();
            bottomPanel = new Panel();
            labelNote = new Label();
            bottomPanel.SuspendLayout();
            SuspendLayout();
            // 
            // titleLabel
            // 
            titleLabel.AutoSize = true;
            titleLabel.Location = new Point(22, 17);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new Size(142, 13);
            titleLabel.TabIndex = 2;
            titleLabel.Text = "Fabrikam Service Report";
            // 
            // topPanel
            // 
            topPanel.Dock = DockStyle.Top;
            topPanel.Location = new Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(1356, 58);
            topPanel.TabIndex = 3;
            // 
            // mainPanel
            // 
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new Point(0, 58);
            mainPanel.Name = "mainPanel";
            mainPanel.Padding = new Padding(20, 10, 20, 10);
            mainPanel.Size = new Size(1356, 568);
            mainPanel.TabIndex = 4;
            // 
            // bottomPanel
            // 
            bottomPanel.Controls.Add(labelNote);
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.Location = new Point(0, 626);
            bottomPanel.Name = "bottomPanel";
            bottomPanel.Size = new Size(1356, 23);
            bottomPanel.TabIndex = 6;
            // 
            // labelNote
            // 
            labelNote.AutoSize = true;
            labelNote.Location = new Point(25, 4);
            labelNote.Name = "labelNote";
            labelNote.Size = new Size(418, 13);
            labelNote.TabIndex = 6;
            labelNote.Text = "Fabrikam is not liable for any damage or accidents caused by misuse of Service Data Tool";
            // 
            // ReportView
            //             
            Controls.Add(mainPanel);
            Controls.Add(bottomPanel);
            Controls.Add(titleLabel);
            Controls.Add(topPanel);
            Name = "ReportView";
            Size = new Size(1356, 649);
            bottomPanel.ResumeLayout(false);
            bottomPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
